/*
 * Builds the data for a property-page editor. Setting PropertyPageType picks one of three kinds of
 * records from Data.Connection.Context and turns each record into a
 * DRABETROPropertyPageControlItem with property rows bound TwoWay to the record. The result is
 * published through Items, together with a heading, a heading image and an add-button caption.
 * Every dependency property forwards its change through a static callback to an instance method
 * that re-raises it on PropertyChanged, and PropertyPageType's callback also calls Load.
 * Categories and organisations form trees: category items keep their top-level account codes in
 * Children2, account codes nest further codes in Children, and organisations keep child
 * organisations in Children and their sites in Children2.
 */
using MibeTo;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Images;
using Landscape.Data;

namespace Landscape
{
    /// <summary>
    /// Interaction logic for PPMain.xaml
    /// </summary>
    public partial class PPMain : UserControl, Plugin.IClose
    {
        /// <summary>
        /// Raised for each change of any of this control's dependency properties, carrying WPF's
        /// own change args. A handler tells which property changed from e.Property and reads
        /// e.OldValue and e.NewValue, since the event type is
        /// DependencyPropertyChangedEventHandler.
        /// </summary>
        public event DependencyPropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared by all six instance change methods. It passes the args on unchanged, so
        /// subscribers see the property identity and the old and new values exactly as WPF reported
        /// them.
        /// </summary>
        private void NotifyPropertyChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            // The null check covers the case where no handler is attached, such as during
            // construction, when no outside code can yet hold a reference to subscribe with.
            if (this.PropertyChanged != null) this.PropertyChanged(o, e);
        }

        public PPMain()
        {
            // Loads the control's XAML-defined content; it has to run before any of the control's
            // named elements are used.
            this.InitializeComponent();

            // The page-level add button starts with the plain add image. Setting it here gives
            // each instance its own object, whereas a reference-type default placed in the
            // property metadata would be one object shared by every PPMain. The assignment raises
            // the changed callback like any other set.
            this.DisplayImageButton = VisualBrushes.CreateBorder(ImageTypes.AddPlain);
        }

        /// <summary>
        /// Heading text for the page. Each Load method sets it together with DisplayImage and
        /// DisplayNameButton before filling Items.
        /// </summary>
        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        /// <summary>
        /// Registered with a null default and FrameworkPropertyMetadataOptions.None, so a change
        /// triggers no layout or render invalidation and only runs OnDisplayNameChanged. No
        /// coercion callback is given.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register(
            "DisplayName", typeof(string), typeof(PPMain),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnDisplayNameChanged),
                null
            ));

        /// <summary>
        /// WPF calls this static callback with the object whose value changed. It hands the args to
        /// that instance, and every property in this class uses the same static-to-instance
        /// forwarding.
        /// </summary>
        private static void OnDisplayNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPMain)d).OnDisplayNameChange(e);
        }

        /// <summary>
        /// Public, so other code can also raise the notification by passing change args of its own.
        /// </summary>
        public void OnDisplayNameChange(DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// Typed as object so it can hold whatever VisualBrushes.CreateBorder returns; every Load
        /// method sets it to the large drop-down arrow image.
        /// </summary>
        public Object DisplayImage
        {
            get { return (Object)GetValue(DisplayImageProperty); }
            set { SetValue(DisplayImageProperty, value); }
        }

        public static readonly DependencyProperty DisplayImageProperty = DependencyProperty.Register(
            "DisplayImage", typeof(Object), typeof(PPMain),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnDisplayImageChanged),
                null
            ));

        private static void OnDisplayImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPMain)d).OnDisplayImageChange(e);
        }

        public void OnDisplayImageChange(DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// Caption of the page-level add button: "Add New Category", "Add New Question" or "Add New
        /// Organisation", depending on the page type loaded.
        /// </summary>
        public string DisplayNameButton
        {
            get { return (string)GetValue(DisplayNameButtonProperty); }
            set { SetValue(DisplayNameButtonProperty, value); }
        }

        public static readonly DependencyProperty DisplayNameButtonProperty = DependencyProperty.Register(
            "DisplayNameButton", typeof(string), typeof(PPMain),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnDisplayNameButtonChanged),
                null
            ));

        private static void OnDisplayNameButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPMain)d).OnDisplayNameButtonChange(e);
        }

        public void OnDisplayNameButtonChange(DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// Image for the page-level add button. The constructor sets it, and no Load method changes
        /// it.
        /// </summary>
        public Object DisplayImageButton
        {
            get { return (Object)GetValue(DisplayImageButtonProperty); }
            set { SetValue(DisplayImageButtonProperty, value); }
        }

        /// <summary>
        /// The null default never shows in practice, because the constructor replaces it on every
        /// instance.
        /// </summary>
        public static readonly DependencyProperty DisplayImageButtonProperty = DependencyProperty.Register(
            "DisplayImageButton", typeof(Object), typeof(PPMain),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnDisplayImageButtonChanged),
                null
            ));

        private static void OnDisplayImageButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPMain)d).OnDisplayImageButtonChange(e);
        }

        public void OnDisplayImageButtonChange(DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(this, e);
        }

        /// <summary>
        /// Selects which records the page shows; this is the only property whose change rebuilds
        /// the content.
        /// </summary>
        public PPTypes PropertyPageType
        {
            // The unboxing cast never meets null, because the registered default is PPTypes.None
            // and a value-type dependency property does not accept null.
            get { return (PPTypes)GetValue(PropertyPageTypeProperty); }
            set { SetValue(PropertyPageTypeProperty, value); }
        }

        /// <summary>
        /// Defaults to PPTypes.None, which Load treats as nothing to show. WPF runs the changed
        /// callback only when the new value differs from the old one, so assigning the current type
        /// again does not reload the page.
        /// </summary>
        public static readonly DependencyProperty PropertyPageTypeProperty = DependencyProperty.Register(
            "PropertyPageType", typeof(PPTypes), typeof(PPMain),
            new FrameworkPropertyMetadata(
                PPTypes.None,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnPropertyPageTypeChanged),
                null
            ));

        private static void OnPropertyPageTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPMain)d).OnPropertyPageTypeChange(e);
        }

        /// <summary>
        /// Notifies first and rebuilds afterwards, so PropertyChanged handlers learn of the new
        /// type before Load replaces the heading properties and Items, each of which raises its own
        /// notification in turn.
        /// </summary>
        public void OnPropertyPageTypeChange(DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(this, e);
            this.Load();
        }

        /// <summary>
        /// Top-level rows of the page. Each Load method replaces the whole collection in one
        /// assignment instead of editing the old one, so a listener sees one Items change per load.
        /// </summary>
        public ObservableCollection<DRABETROPropertyPageControlItem> Items
        {
            get { return (ObservableCollection<DRABETROPropertyPageControlItem>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Null by default, so Items stays null until a page type other than None is first
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            "Items", typeof(ObservableCollection<DRABETROPropertyPageControlItem>), typeof(PPMain),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnItemsChanged),
                null
            ));

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PPMain)d).OnItemsChange(e);
        }

        public void OnItemsChange(DependencyPropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(this, e);
        }

        private void Load()
        {
            // Returning here leaves Items and the heading properties as they were, so switching
            // back to None keeps showing the last page loaded rather than clearing it.
            if (this.PropertyPageType == PPTypes.None) return;

            switch (this.PropertyPageType)
            {
                // Each supported page type maps to one builder that sets the heading properties
                // and then Items.
                case PPTypes.CategoryAndAccountCodes:
                    this.LoadCategoryAndAccountCodes();
                    break;
                case PPTypes.UserDefinedQuestions:
                    this.LoadQuestions();
                    break;
                case PPTypes.OrganisationAndSites:
                    this.LoadOrganisationsAndSites();
                    break;
                // Any other PPTypes value also leaves the current content unchanged.
                default:
                    break;
            }
        }


        /// <summary>
        /// Builds the category page: one item per category, in the order the context yields them.
        /// Unlike the other two pages, no sorting is applied to the top level.
        /// </summary>
        private void LoadCategoryAndAccountCodes()
        {
            // A new collection is filled completely and only then assigned, so a half-built list
            // is never exposed through Items.
            ObservableCollection<DRABETROPropertyPageControlItem> items = new ObservableCollection<DRABETROPropertyPageControlItem>();

            this.DisplayName = "Categories and Account Codes";
            this.DisplayImage = VisualBrushes.CreateBorder(ImageTypes.LargeDropDownArrow);
            this.DisplayNameButton = "Add New Category";

            // Each LoadCategory call also loads that category's whole account-code tree, so the
            // full page exists before Items is set.
            foreach (Data.AccountCodeCategory category in Data.Connection.Context.AccountCodeCategories) items.Add(this.LoadCategory(category));

            this.Items = items;
        }

        /// <summary>
        /// Builds one category row: the item itself, three editable property rows, and the
        /// category's top-level account codes as Children2.
        /// </summary>
        private DRABETROPropertyPageControlItem LoadCategory(Data.AccountCodeCategory category)
        {
            // Data keeps the entity on the item, so code handling the item's buttons can reach the
            // category it stands for.
            DRABETROPropertyPageControlItem item = new DRABETROPropertyPageControlItem
            {
                ToolTipAddButton = "Add Account Code",
                ToolTipEditButton = "Edit Category",
                ToolTipRemoveButton = "Remove Category",
                Data = category
            };

            // The item's display name and the Name row below both bind TwoWay to accName. Editing
            // either one therefore writes to the same field of the category.
            item.SetBinding(DRABETROPropertyPageControlItem.DisplayNameProperty, new Binding
            {
                Path = new PropertyPath("accName"),
                Source = category,
                Mode = BindingMode.TwoWay
            });

            ObservableCollection<DRABETROPropertyPageControlPropertyElement> properties = new ObservableCollection<DRABETROPropertyPageControlPropertyElement>();

            // One variable is reused for every row, but each row is a new object. Its binding is
            // set first, and it is added to the collection only after its control type and
            // alignment are set.
            DRABETROPropertyPageControlPropertyElement prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Name";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("accName"),
                Source = category,
                Mode = BindingMode.TwoWay
            });
            // String rows are right-aligned and Boolean rows centred, a pairing every builder in
            // this class keeps.
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Is Income";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("accIsIncome"),
                Source = category,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Is Cash Item";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("accIsCashItem"),
                Source = category,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);

            // Props is assigned after all rows are added, and the rows sit in the collection in
            // the order of the Add calls.
            item.Props = properties;

            // Only codes of this category whose parent is null become direct children here; codes
            // with a parent are reached through the recursion in LoadAccountCode. The codes are
            // ordered by acAccCode, so codes "300", "100" and "200" are added as "100", "200",
            // "300". They go into Children2, not Children.
            foreach (Data.AccountCode accode in Data.Connection.Context.AccountCodes.Filter(ac => ac.acCategoryID == category.accID && ac.acParentID == null).OrderBy(ac => ac.acAccCode)) item.Children2.Add(this.LoadAccountCode(accode));

            return item;
        }

        /// <summary>
        /// Builds one account-code row and, by calling itself for each child, the whole subtree
        /// below it. The parent links must form a tree, because a code reachable from itself would
        /// make the recursion never end.
        /// </summary>
        private DRABETROPropertyPageControlItem LoadAccountCode(Data.AccountCode accode)
        {
            DRABETROPropertyPageControlItem item = new DRABETROPropertyPageControlItem
            {
                ToolTipAddButton = "Add Account Code",
                ToolTipEditButton = "Edit Account Code",
                ToolTipRemoveButton = "Remove Account Code",
                Data = accode
            };

            // The item's name and the Account Code row share the acAccCode path, just as a
            // category's name and Name row share accName.
            item.SetBinding(DRABETROPropertyPageControlItem.DisplayNameProperty, new Binding
            {
                Path = new PropertyPath("acAccCode"),
                Source = accode,
                Mode = BindingMode.TwoWay
            });

            ObservableCollection<DRABETROPropertyPageControlPropertyElement> properties = new ObservableCollection<DRABETROPropertyPageControlPropertyElement>();

            DRABETROPropertyPageControlPropertyElement prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Account Code";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("acAccCode"),
                Source = accode,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Description";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("acDescription"),
                Source = accode,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Is Active";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("acIsActive"),
                Source = accode,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Is Income";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("acIsIncome"),
                Source = accode,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Is Development";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("acIsDevelopment"),
                Source = accode,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);

            // Both tolerance values are edited through String rows, right-aligned like the other
            // text fields.
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Tolerance Absolute";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("acToleranceAbsolute"),
                Source = accode,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Tolerance Percent";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("acTolerancePercent"),
                Source = accode,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Include in Traffic Light";
            // This is the only binding in the class with a converter: ByteToBoolConverter sits
            // between acIncludeInTrafficLights and the Boolean row. Because the mode is TwoWay,
            // the converter's back-conversion is what writes an edit to the entity.
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("acIncludeInTrafficLights"),
                Source = accode,
                Converter = new ByteToBoolConverter(),
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);

            item.Props = properties;

            // Nested codes go into Children, while a category's top-level codes go into Children2.
            // The filter checks only acParentID, so a child is listed under its parent whatever
            // its acCategoryID. For example, a code with acID 5 receives every code whose
            // acParentID is 5, and each child's subtree is complete before the next child is
            // added.
            foreach (Data.AccountCode child in Data.Connection.Context.AccountCodes.Filter(ac => ac.acParentID == accode.acID).OrderBy(ac => ac.acAccCode)) item.Children.Add(this.LoadAccountCode(child));

            return item;
        }

        /// <summary>
        /// Builds a flat list of questions; each becomes a top-level item with no children.
        /// </summary>
        private void LoadQuestions()
        {
            ObservableCollection<DRABETROPropertyPageControlItem> items = new ObservableCollection<DRABETROPropertyPageControlItem>();

            this.DisplayName = "User Defined Questions";
            this.DisplayImage = VisualBrushes.CreateBorder(ImageTypes.LargeDropDownArrow);
            this.DisplayNameButton = "Add New Question";

            // Sorted by LocalisedQuestion while each item displays aqQuestion, so where the two
            // differ, the visible names need not be in alphabetical order.
            foreach (Data.AppraisalQuestion question in Data.Connection.Context.AppraisalQuestions.OrderBy(q => q.LocalisedQuestion)) items.Add(this.LoadQuestion(question));

            this.Items = items;
        }

        /// <summary>
        /// Builds the row set for one question: fifteen property rows, each bound TwoWay to a field
        /// of the question.
        /// </summary>
        private DRABETROPropertyPageControlItem LoadQuestion(Data.AppraisalQuestion question)
        {
            // The add button is hidden because a question item is never given children.
            DRABETROPropertyPageControlItem item = new DRABETROPropertyPageControlItem
            {
                ShowAddButton = false,
                ToolTipEditButton = "Edit Question",
                ToolTipRemoveButton = "Remove Question",
                Data = question,
            };
            // The item's name and the Question row both bind aqQuestion, so an edit in either
            // place changes the same field.
            item.SetBinding(DRABETROPropertyPageControlItem.DisplayNameProperty, new Binding
            {
                Path = new PropertyPath("aqQuestion"),
                Source = question,
                Mode = BindingMode.TwoWay
            });

            ObservableCollection<DRABETROPropertyPageControlPropertyElement> properties = new ObservableCollection<DRABETROPropertyPageControlPropertyElement>();
            DRABETROPropertyPageControlPropertyElement prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Question";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqQuestion"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Validation Formula";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqValidationFormula"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Validation Message";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqValidationMessage"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Comments";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqComments"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Help URL";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqHelpUrl"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Read Only Formula";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqReadOnlyFormula"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Answer Varies By Year";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqAnswerVariesByYear"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            // Answer Varies By Year, Is Protected and Is Validation Enabled are the only Boolean
            // rows of a question. Every other row, the formulas and Max Length included, is a
            // String row.
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Format";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqFormat"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Is Protected";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqProtected"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Is Validation Enabled";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqEnableValidation"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.Boolean;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Center;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Visibility Formula";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqVisibilityFormula"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Answer Required Formula";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqAnswerRequiredFormula"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Default Answer";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqDefaultAnswer"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Total Formula";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqTotalFormula"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Max Length";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("aqMaxLength"),
                Source = question,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);
            // Props is set once, after all fifteen rows exist, so the item never holds a partial
            // row list.
            item.Props = properties;

            return item;
        }

        /// <summary>
        /// Builds the organisation page from top-level organisations only (null oParentID), sorted
        /// by oName. Nested organisations and all sites are added by LoadOrganisation.
        /// </summary>
        private void LoadOrganisationsAndSites()
        {
            ObservableCollection<DRABETROPropertyPageControlItem> items = new ObservableCollection<DRABETROPropertyPageControlItem>();

            this.DisplayName = "Organisations and Sites";
            this.DisplayImage = VisualBrushes.CreateBorder(ImageTypes.LargeDropDownArrow);
            this.DisplayNameButton = "Add New Organisation";

            foreach (Data.Organisation organisation in Data.Connection.Context.Organisations.Filter(o => o.oParentID == null).OrderBy(o => o.oName)) items.Add(this.LoadOrganisation(organisation));

            this.Items = items;
        }

        /// <summary>
        /// Builds one organisation and, recursively, everything under it: child organisations go
        /// into Children and the organisation's sites into Children2. As with account codes, the
        /// parent links must not loop back, or the recursion would not end.
        /// </summary>
        private DRABETROPropertyPageControlItem LoadOrganisation(Data.Organisation organisation)
        {
            DRABETROPropertyPageControlItem item = new DRABETROPropertyPageControlItem
            {
                ToolTipAddButton = "Add Site",
                ToolTipEditButton = "Edit Organisation",
                ToolTipRemoveButton = "Remove Organisation",
                Data = organisation
            };

            // The item's name and the Name row share oName, so renaming in either place updates
            // the same field.
            item.SetBinding(DRABETROPropertyPageControlItem.DisplayNameProperty, new Binding
            {
                Path = new PropertyPath("oName"),
                Source = organisation,
                Mode = BindingMode.TwoWay
            });

            ObservableCollection<DRABETROPropertyPageControlPropertyElement> properties = new ObservableCollection<DRABETROPropertyPageControlPropertyElement>();

            DRABETROPropertyPageControlPropertyElement prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Name";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("oName"),
                Source = organisation,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Registration Number";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("oRegistrationNumber"),
                Source = organisation,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "HC Number";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("oHCNumber"),
                Source = organisation,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Logo";
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Comments";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("oComments"),
                Source = organisation,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            item.Props = properties;

            // Child organisations are loaded before sites, and each child organisation's subtree
            // is complete before the next child is added.
            foreach (Data.Organisation child in Data.Connection.Context.Organisations.Filter(o => o.oParentID == organisation.oID).OrderBy(o => o.oName)) item.Children.Add(this.LoadOrganisation(child));
            // A site is matched by sOrganisationID, so it appears only under the organisation
            // whose oID it holds. Sites are ordered by sName and built by LoadSite as leaves.
            foreach (Data.Site site in Data.Connection.Context.Sites.Filter(s => s.sOrganisationID == organisation.oID).OrderBy(s => s.sName)) item.Children2.Add(this.LoadSite(site));

            return item;
        }

        /// <summary>
        /// Builds a leaf row for one site, with seven String rows bound TwoWay to its fields.
        /// </summary>
        private DRABETROPropertyPageControlItem LoadSite(Data.Site site)
        {
            // The add button is hidden because a site item is never given children.
            DRABETROPropertyPageControlItem item = new DRABETROPropertyPageControlItem
            {
                ShowAddButton = false,
                ToolTipEditButton = "Edit Site",
                ToolTipRemoveButton = "Remove Site",
                Data = site
            };

            // The item's name and the Name row both bind sName.
            item.SetBinding(DRABETROPropertyPageControlItem.DisplayNameProperty, new Binding
            {
                Path = new PropertyPath("sName"),
                Source = site,
                Mode = BindingMode.TwoWay
            });

            ObservableCollection<DRABETROPropertyPageControlPropertyElement> properties = new ObservableCollection<DRABETROPropertyPageControlPropertyElement>();

            DRABETROPropertyPageControlPropertyElement prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Name";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("sName"),
                Source = site,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "E-mail Server Address";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("sEmailServerAddress"),
                Source = site,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "E-mail Server Log On Name";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("sEmailServerLogOnName"),
                Source = site,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "E-mail Server Password";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("sEmailServerPassword"),
                Source = site,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Proxy Server Address";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("sProxyServerAddress"),
                Source = site,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Proxy Server Log On Name";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("sProxyServerLogOnName"),
                Source = site,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            prop = new DRABETROPropertyPageControlPropertyElement();
            prop.QuestionText = "Proxy Server Password";
            prop.SetBinding(DRABETROPropertyPageControlPropertyElement.QuestionAnswerProperty, new Binding
            {
                Path = new PropertyPath("sProxyServerPassword"),
                Source = site,
                Mode = BindingMode.TwoWay
            });
            prop.ControlType = DRABETROComboBoxTypes.String;
            prop.QuestionAnswerTextAlignment = System.Windows.TextAlignment.Right;
            properties.Add(prop);

            // Unlike LoadAccountCode and LoadOrganisation, this builder never fills Children or
            // Children2, so a site ends its branch of the tree.
            item.Props = properties;

            return item;
        }

        private void AddButton_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {

        }

        public void Close()
        {

        }
    }
}
