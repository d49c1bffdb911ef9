using System.Collections.Generic;
using Landscape.Helper;
using Landscape.Helper.ThreadedCollections.old;
using LandscapeHelper;
using Xunit;

namespace Landscape.Tests
{
    public class HelperLibraryTests
    {
        [Fact]
        public void SettingDeleteOnATraceCollectionClearsItThroughItsDependsOnMethod()
        {
            var tracer = new Tracer(null, (int)Tracer.Props.MySelf);
            var category = new TraceCollection(tracer, (int)TraceCollection.Props.MySelf) { Category = "sql" };
            tracer.Add(category);
            category.Add(new TraceItem { Text = "select 1" });

            category.Delete = true;

            Assert.Empty(category);
        }

        [Fact]
        public void OnChangeRaisesPropertyChangedUnderTheNameOfThePropID()
        {
            var item = new TraceItem();
            var names = new List<string>();
            item.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            item.Text = "a";
            item.Counter = 2;

            Assert.Equal(new[] { "Text", "Counter" }, names);
        }

        private class Owner : LightBindingSource
        {
            public const int ItemsID = 7;
            public int ItemsChanged;
            public int TextChanged;
            public ThreadSafeCollection<TraceItem> Items;
            public Owner() { Items = new ThreadSafeCollection<TraceItem>(this, ItemsID); }
            public TraceItem Held { set { OnChange(1, value); } }

            [DependsOn(ItemsID)]
            private void OnItems() { ItemsChanged++; }

            [DependsOn((int)TraceItem.Props.Text)]
            private void OnText() { TextChanged++; }
        }

        [Fact]
        public void ACollectionReportsItsChangesAndThoseOfItsItemsToItsParent()
        {
            var owner = new Owner();
            var item = new TraceItem();
            owner.Items.Add(item);
            item.Text = "x";
            owner.Items.Remove(item);
            item.Text = "y";

            Assert.Equal(2, owner.ItemsChanged);
            Assert.Equal(0, owner.TextChanged);
            Assert.Null(item.ParentElement);
        }

        [Fact]
        public void AnObjectHeldInAPropertyReportsItsChangesToItsHolder()
        {
            var owner = new Owner();
            var item = new TraceItem();
            owner.Held = item;

            item.Text = "x";

            Assert.Equal(1, owner.TextChanged);
        }
    }
}
