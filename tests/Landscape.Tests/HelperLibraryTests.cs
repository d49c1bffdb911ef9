using System;
using System.Collections.Generic;
using System.Threading;
using Landscape.Data;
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
        public void AnObjectHeldInAPropertyReportsItsChangesToItsHolderUntilReplaced()
        {
            var owner = new Owner();
            var item = new TraceItem();
            owner.Held = item;
            item.Text = "x";
            owner.Held = new TraceItem();
            item.Text = "y";

            Assert.Equal(1, owner.TextChanged);
        }
    
        [Fact]
        public void AConnectionStringPortIsReadThroughTryConvertAndFallsBackToTheDefault()
        {
            Assert.Equal(1500, new fcSqlConnectionString("Server=db,1500;Database=ls").Port);
            Assert.Equal(1433, new fcSqlConnectionString("Server=db,abc;Database=ls").Port);
        }

        [Fact]
        public void CommandLineValuesConvertOrKeepTheirDefault()
        {
            Assert.Equal(4096, "4096".TryConvert<int>(8192));
            Assert.Equal(8192, "many".TryConvert<int>(8192));
            Assert.True("true".TryConvert<bool>(false));
            Assert.Null(System.Converter.TryConvert<int>("x"));
        }

        [Fact]
        public void IsEquivalentToToleratesRoundingButNotNullAgainstAValue()
        {
            Assert.True(System.Converter.IsEquivalentTo(0, 0.000001m));
            Assert.False(System.Converter.IsEquivalentTo((decimal?)null, (decimal?)0m));
            Assert.False(System.Converter.IsEquivalentTo(1.5, 1.6));
        }

        [Fact]
        public void SplitCSVKeepsSeparatorsAndQuotesInsideQuotedFields()
        {
            Assert.Equal(new[] { "A", "Flat, 2 bed", "say \"hi\"", "" }, System.Converter.SplitCSV("A,\"Flat, 2 bed\",\"say \"\"hi\"\"\",", ','));
        }

        [Fact]
        public void DivideGivesNullForAZeroDivisor()
        {
            Assert.Null(System.Converter.Divide(10m, 0m));
            Assert.Equal(2.5m, System.Converter.Divide(10m, 4m));
            Assert.Equal(0.33m, System.Converter.DivideWithPrecision(1m, 3m));
        }

        [Fact]
        public void GetXMLAttributesGivesNullForAMissingAttribute()
        {
            var data = LandscapeHelper.Helper.GetXMLAttributes("cBusinessAppraisal", "<root><cBusinessAppraisal Version='7'/></root>", new[] { "Version", "MinimumClientVersion" });
            Assert.Equal("7", data["Version"]);
            Assert.Null(data["MinimumClientVersion"]);
        }

        [Fact]
        public void InflateCompoundsYearOnYear()
        {
            Assert.Equal(110.25m, LandscapeHelper.Inflation.Inflate(100m, 0.05m, 2));
            Assert.Equal(100d, LandscapeHelper.Inflation.Inflate(110.25d, 0.05d, -2), 9);
        }

        [Fact]
        public void TryLockGoesOnWithoutTheLockAfterTheTimeout()
        {
            var target = new object();
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var other = new Thread(() => { lock (target) { held.Set(); release.Wait(); } });
            other.Start();
            held.Wait();
            try
            {
                using (LandscapeHelper.Lock.TryLock(target, "test", 50))
                    Assert.False(Monitor.IsEntered(target));
            }
            finally
            {
                release.Set();
                other.Join();
            }
            using (LandscapeHelper.Lock.TryLock(target, "test", 50))
                Assert.True(Monitor.IsEntered(target));
            Assert.False(Monitor.IsEntered(target));
        }
    
        [Fact]
        public void AQuestionDictionaryFindsTheNamesWithAPrefix()
        {
            var questions = new QuestionDictionary();
            questions.Add("Unit.Rent", Guid.NewGuid(), 0, null);
            questions.Add("Unit.Size", Guid.NewGuid(), 0, null);
            questions.Add("Scheme.Name", Guid.NewGuid(), 0, null);

            Assert.Equal(new[] { "Unit.Rent", "Unit.Size" }, questions.GetAllQuestionsStartingWidth("Unit."));
        }
    }
}
