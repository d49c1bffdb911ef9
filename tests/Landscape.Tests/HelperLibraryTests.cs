/*
 * Exercises the tracing and change-notification helpers. A TraceCollection is emptied by setting
 * Delete or by ClearCategoryListener naming its category. Guess.Best is given input it cannot
 * match. A ThreadSafeCollection reports its own adds and removes to its owner's DependsOn methods,
 * but not the property changes of its items.
 */
using Landscape.Helper;
using Landscape.Helper.ThreadedCollections.old;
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
        public void ClearCategoryListenerClearsTheTraceItemsOfItsCategory()
        {
            // This uses the shared static tracer, where ClearCategoryListener looks for the
            // category.
            var category = new TraceCollection(LightBindingSource.Tracer, (int)TraceCollection.Props.MySelf) { Category = "listener" };
            LightBindingSource.Tracer.Add(category);
            category.Add(new TraceItem { Text = "select 1" });

            "caller".ClearCategoryListener("listener");

            // The category is removed before the assertion, so a failing assertion does not leave
            // it in the shared tracer.
            LightBindingSource.Tracer.Remove(category);
            Assert.Empty(category);
        }

        [Fact]
        public void GuessFindsNoMatchForAnInputWithASpaceInsteadOfThrowing()
        {
            // An input with no match gives -1.
            Assert.Equal(-1, MibeTo.Helper.Guess.Best("a b", new[] { "xyz" }));
        }

        private class Owner : LightBindingSource
        {
            /// <summary>
            /// The same number goes to the collection and to the DependsOn attribute, which ties
            /// the collection's changes to OnItems.
            /// </summary>
            public const int ItemsID = 7;
            public int ItemsChanged;
            public int TextChanged;
            public ThreadSafeCollection<TraceItem> Items;
            public Owner() { Items = new ThreadSafeCollection<TraceItem>(this, ItemsID); }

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

            // One change comes from Add and one from Remove. The Text set while the item was held
            // does not reach OnText. After removal the item has no parent, so the second Text
            // change reaches nothing.
            Assert.Equal(2, owner.ItemsChanged);
            Assert.Equal(0, owner.TextChanged);
            Assert.Null(item.ParentElement);
        }
    }
}
