/*
 * Builds the RoughnessPane user control. The constructor picks a UI language from the registry,
 * applies it to the thread and to the default Language of WPF elements, and creates a DataCtx
 * before loading the markup. DataCtx and its nested classes are DependencyObjects that hold the
 * pane's state: shared filter options, one configuration object per roughness standard, and a
 * LocalProps object with the current input and status flags. A host fills these through
 * SetInputData and TheDataContext, and learns of user actions through public events that private
 * click handlers raise with the clicked sender. Help requests start from either the focused
 * element or a visible tooltip, and both paths walk up the element tree to the nearest non-empty
 * Tag and hand it to OnHelpPressed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;
using System.Globalization;
using System.Threading;
using WpfControls.EventHandlers;
using WpfControls.UIElements;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace WpfControls
{
    /// <summary>
    /// Interaction logic for roughnessPane.xaml
    /// </summary>
    public partial class RoughnessPane : UserControl
    {
        /// <summary>
        /// Raised only by FireDataChanged, which passes the changed context and the property change
        /// arguments to subscribers without altering them.
        /// </summary>
        public event EventHandlers.ContextPropertyChangedHandler OnContextPropertyChanged;

        /// <summary>
        /// Lets other code raise OnContextPropertyChanged from outside the pane. With no
        /// subscribers the null check makes the call do nothing, so callers need not check for
        /// listeners first.
        /// </summary>
        public void FireDataChanged(BaseDataContext ctx, DependencyPropertyChangedEventArgs e)
        {
            if (OnContextPropertyChanged != null)
                OnContextPropertyChanged(ctx, e);
        }

        /// <summary>
        /// Chains to the main constructor with empty registry paths. Unless a Language value is
        /// found under those paths, the switch below matches nothing and the pane stays at en-US.
        /// </summary>
        public RoughnessPane()
            : this("", "")
        {
        }

        /// <summary>
        /// Static, so one flag is shared by every RoughnessPane in the process. The first
        /// constructor to reach the override sets it, and every later pane skips the override.
        /// </summary>
        private static bool LanguageOverridden;

        /// <summary>
        /// Runs its steps in a fixed order: resolve the language, set the thread cultures, override
        /// the element Language once, create TheDataContext, register the Help command, load the
        /// markup, then hook Loaded. The data context is assigned before InitializeComponent, so it
        /// is already non-null while the markup's elements are being created. Example: a user key
        /// whose Language is "JPN" gives ja-JP. A user key with no Language value and a machine key
        /// holding "CHS" gives zh-CN. "DEU" matches no case and leaves en-US.
        /// </summary>
        public RoughnessPane(string UserVersionRegistry, string MachineVersionRegistry)
        {
            // Set culture
            string lang = "en-US";
            // Starts empty so that a missing key or value falls through the switch without a
            // match, leaving lang at its en-US default.
            string myKey = "";

            // OpenSubKey returns null when the key does not exist, which skips the whole lookup.
            // The key is opened read-only.
            RegistryKey productBaseUser = Registry.CurrentUser.OpenSubKey(UserVersionRegistry);
            if (productBaseUser != null) {
                // GetValue returns the supplied default "" when the value is absent. ToString
                // turns any stored value, string or not, into text for the switch.
                myKey = productBaseUser.GetValue("Language", "").ToString();
                // The machine-wide key is consulted only when the user key exists but yields an
                // empty Language. If the user key itself is missing, this branch is never reached
                // and the machine key is not read.
                if(myKey == "") {
                    RegistryKey productBase = Registry.LocalMachine.OpenSubKey(MachineVersionRegistry);
                    if (productBase != null) {
                        myKey = productBase.GetValue("Language", "").ToString();
                        // Releases the machine key handle inside the branch that opened it, before
                        // the user key is closed below.
                        productBase.Close();
                    }
                }
                // Closed after the machine lookup, so both handles are released before the culture
                // is applied.
                productBaseUser.Close();
            }
            // Maps three-letter codes to culture names. The match is exact and case-sensitive
            // ("jpn" does not match), and there is no default branch, so any other code keeps lang
            // at en-US.
            switch (myKey) {
                case "ENU":
                    lang = "en-US";
                    break;
                case "JPN":
                    lang = "ja-JP";
                    break;
                case "CHS":
                    lang = "zh-CN";
                    break;
                case "CHT":
                    lang = "zh-TW";
                    break;
            }
            // Only its IetfLanguageTag is used, to build the XmlLanguage for the element Language
            // override below.
            CultureInfo culture = CultureInfo.CreateSpecificCulture(lang);
            // CurrentUICulture selects which localized resources are loaded. It applies to the
            // constructing thread only.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            // CurrentCulture governs number and date formatting done in code on this thread. It is
            // set separately from the element Language that WPF bindings use.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
            // Overrides the default Language of every FrameworkElement in the process, not only
            // this pane. WPF bindings format numbers with an element's Language, which otherwise
            // stays en-US whatever the thread culture is. Without this, values such as XRange
            // would ignore the registry setting. It sits before InitializeComponent so the
            // override is in place when the pane's elements are built. A type's metadata can be
            // overridden only once, so the first pane's language holds for later panes.
            if (!LanguageOverridden) {
                FrameworkElement.LanguageProperty.OverrideMetadata(
               typeof(FrameworkElement),
               new FrameworkPropertyMetadata(
                   System.Windows.Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
                // Set immediately after the override succeeds. If OverrideMetadata throws, the
                // flag stays false.
                LanguageOverridden = true;
            }

            // Create the datacontext
            TheDataContext = new DataCtx(this);

            // Register Help command 
            CommandManager.RegisterClassCommandBinding(
            typeof(Window),
            new CommandBinding(
                ApplicationCommands.Help,
                (x, y) => { System.Windows.MessageBox.Show("Help"); })
            );

            // Load the components
            InitializeComponent();

            // When loaded, fix possible fonts issues
            this.Loaded += delegate
            {
                // Runs on every Loaded event. WPF can raise Loaded more than once for the same
                // control, for example after it is removed from and re-added to a tree, so this
                // assignment may repeat harmlessly.
                PresentationSource presentationSource = PresentationSource.FromVisual(this);

                // CompositionTarget is an HwndTarget only when the pane is hosted in a Win32
                // window; in other hosts the cast yields null and nothing changes. RenderMode
                // belongs to the window's target, so SoftwareOnly switches the whole window to
                // software rendering, not just this pane.
                HwndTarget hwndTarget = presentationSource.CompositionTarget as HwndTarget;
                if (hwndTarget != null)
                    hwndTarget.RenderMode = RenderMode.SoftwareOnly;
            };
        }

        /// <summary>
        /// Registered on RoughnessPane with a null default. The constructor assigns a fresh
        /// DataCtx, so it is non-null from construction unless a caller later sets it to null.
        /// </summary>
        public static readonly DependencyProperty TheDataContextProperty =
            DependencyProperty.Register("TheDataContext", typeof(DataCtx), typeof(RoughnessPane), new PropertyMetadata(null));

        /// <summary>
        /// This is a separate dependency property, not FrameworkElement.DataContext. SetInputData
        /// reads through it without a null check.
        /// </summary>
        public DataCtx TheDataContext
        {
            get { return (DataCtx)GetValue(TheDataContextProperty); }
            set { SetValue(TheDataContextProperty, value); }
        }

        #region "EventHandler forwarding"

        /// <summary>
        /// Groups the pane's settings into one DependencyObject. Pane-wide options (form removal,
        /// noise filter, standards map) sit directly on it. Each standard has a nested
        /// BaseDataContext subclass, and LocalProps holds the input and state flags. Every nested
        /// object receives the same parent pane in the constructor.
        /// </summary>
        public class DataCtx : BaseDataContext
        {
            //
            // Interface dependency properties
            //  To create a new roughness standard:
            //  1-  Add/remove dependency properties in the place that 
            //      begins with the comment below. 
            //      Suggestion: Copy an existing one as dependency properties 
            //      tend to be verbose.
            //  2-  Create a new class or copy an existing one, and add the
            //      desired dependency properties for it - if parameters are
            //      strongly different.
            public static readonly DependencyProperty LocalPropertiesProperty =
                DependencyProperty.Register("LocalProperties", typeof(LocalProps), typeof(DataCtx), new PropertyMetadata(null));

            /// <summary>
            /// Off by default. Nothing in this class ties it to SelectedFormRemovalType or to
            /// either list of form removal types.
            /// </summary>
            public static readonly DependencyProperty FormRemovalProperty =
                DependencyProperty.Register("FormRemoval", typeof(bool), typeof(DataCtx), new PropertyMetadata(false));

            /// <summary>
            /// A code-to-label map for image input, null until the host assigns one. Its profile
            /// counterpart is kept separately, so the two data types can offer different choices.
            /// </summary>
            public static readonly DependencyProperty ImageFormRemovalTypesProperty =
                DependencyProperty.Register("ImageFormRemovalTypes", typeof(Dictionary<int, string>), typeof(DataCtx), new UIPropertyMetadata(null));

            /// <summary>
            /// Same shape as ImageFormRemovalTypes, for profile input. It also defaults to null.
            /// </summary>
            public static readonly DependencyProperty ProfileFormRemovalTypesProperty =
                DependencyProperty.Register("ProfileFormRemovalTypes", typeof(Dictionary<int, string>), typeof(DataCtx), new UIPropertyMetadata(null));

            /// <summary>
            /// A plain int defaulting to 0. Nothing here checks it against the keys of either form
            /// removal dictionary, so the host must keep the two consistent.
            /// </summary>
            public static readonly DependencyProperty SelectedFormRemovalTypeProperty =
                DependencyProperty.Register("SelectedFormRemovalType", typeof(int), typeof(DataCtx), new UIPropertyMetadata(0));

            /// <summary>
            /// Off by default. The cutoff list, selection and units below are separate properties
            /// that keep their values whether this is on or off.
            /// </summary>
            public static readonly DependencyProperty NoiseFilterProperty =
                DependencyProperty.Register("NoiseFilter", typeof(bool), typeof(DataCtx), new UIPropertyMetadata(false));

            /// <summary>
            /// Candidate cutoff values are held as strings, not numbers. The list is null until
            /// assigned.
            /// </summary>
            public static readonly DependencyProperty NoiseFilterCutoffValuesProperty =
                DependencyProperty.Register("NoiseFilterCutoffValues", typeof(List<string>), typeof(DataCtx), new UIPropertyMetadata(null));

            /// <summary>
            /// Defaults to "". It is not checked against NoiseFilterCutoffValues, so it can hold a
            /// value absent from the list.
            /// </summary>
            public static readonly DependencyProperty SelectedNoiseFilterCutoffValueProperty =
                DependencyProperty.Register("SelectedNoiseFilterCutoffValue", typeof(string), typeof(DataCtx), new UIPropertyMetadata(""));

            /// <summary>
            /// A units list stored apart from the values list. It defaults to null.
            /// </summary>
            public static readonly DependencyProperty NoiseFilterCutoffUnitsProperty =
    DependencyProperty.Register("NoiseFilterCutoffUnits", typeof(List<string>), typeof(DataCtx), new PropertyMetadata(null));


            // Roughness Standards
            public static readonly DependencyProperty RoughnessStandardsProperty =
                DependencyProperty.Register("RoughnessStandards", typeof(Dictionary<string, bool>), typeof(RoughnessPane), new PropertyMetadata(null));


            //ISO 4287
            public static readonly DependencyProperty ISO4287ConfProperty =
                DependencyProperty.Register("ISO4287Conf", typeof(ISO4287), typeof(DataCtx), new PropertyMetadata(null));
            //ISO 13565
            public static readonly DependencyProperty ISO13565ConfProperty =
                DependencyProperty.Register("ISO13565Conf", typeof(ISO13565), typeof(DataCtx), new PropertyMetadata(null));
            //ISO 12085
            public static readonly DependencyProperty ISO12085ConfProperty =
                DependencyProperty.Register("ISO12085Conf", typeof(ISO12085), typeof(DataCtx), new PropertyMetadata(null));
            //MUFU
            public static readonly DependencyProperty MUFUConfProperty =
                DependencyProperty.Register("MUFUConf", typeof(MUFU), typeof(DataCtx), new PropertyMetadata(null));
            //SPIPLegacy
            public static readonly DependencyProperty SPIPLegacyConfProperty =
                DependencyProperty.Register("SPIPLegacyConf", typeof(SPIPLegacy), typeof(DataCtx), new PropertyMetadata(null));
            //Plug-Ins
            public static readonly DependencyProperty PlugInsConfProperty =
                DependencyProperty.Register("PlugInsConf", typeof(PlugIns), typeof(DataCtx), new PropertyMetadata(null));


            /// <summary>
            /// Explicit values: -1 means no data, 0 profile data, 1 image data. LocalProps.DataType
            /// starts at ENoData until SetInputData supplies a type.
            /// </summary>
            public enum EDataType
            {
                ENoData = -1,
                EProfileData = 0,
                EImageData = 1
            }

            /// <summary>
            /// Holds the state tied to the current input: its name, range, unit and type, the
            /// profile type choices, a message list, and several boolean flags that all start
            /// false. DataCtx creates one instance and stores it in LocalProperties.
            /// </summary>
            public class LocalProps : DependencyObject
            {
                public LocalProps()
                {
                    // Messages is read-only from outside, so it can only be set through its key,
                    // and this constructor does that once. Creating the collection here gives
                    // every instance its own list. A reference-type default in the metadata would
                    // be one object shared by all instances.
                    SetValue(MessagesProperty, new System.Collections.ObjectModel.ObservableCollection<MessageEntry>());
                }

                /// <summary>
                /// Defaults to "". SetInputData writes it from its name argument.
                /// </summary>
                public static readonly DependencyProperty InputProfileProperty =
                    DependencyProperty.Register("InputProfile", typeof(string), typeof(LocalProps), new UIPropertyMetadata(""));

                public string InputProfile
                {
                    get { return (string)GetValue(InputProfileProperty); }
                    set { SetValue(InputProfileProperty, value); }
                }

                /// <summary>
                /// Starts at ENoData. SetInputData writes it last of its four values, after name,
                /// range and unit.
                /// </summary>
                public static readonly DependencyProperty DataTypeProperty =
                    DependencyProperty.Register("DataType", typeof(EDataType), typeof(LocalProps), new PropertyMetadata(EDataType.ENoData));

                public EDataType DataType
                {
                    get { return (EDataType)GetValue(DataTypeProperty); }
                    set { SetValue(DataTypeProperty, value); }
                }
                /// <summary>
                /// Defaults to 0.0, which also stands for "no input set" until SetInputData runs.
                /// </summary>
                public static readonly DependencyProperty XRangeProperty =
                    DependencyProperty.Register("XRange", typeof(double), typeof(LocalProps), new PropertyMetadata(0.0));

                public double XRange
                {
                    get { return (double)GetValue(XRangeProperty); }
                    set { SetValue(XRangeProperty, value); }
                }

                /// <summary>
                /// Defaults to "". It describes XRange, and SetInputData always sets the two
                /// together.
                /// </summary>
                public static readonly DependencyProperty XUnitProperty =
                    DependencyProperty.Register("XUnit", typeof(string), typeof(LocalProps), new PropertyMetadata(""));

                public string XUnit
                {
                    get { return (string)GetValue(XUnitProperty); }
                    set { SetValue(XUnitProperty, value); }
                }

                /// <summary>
                /// A code-to-label map of profile types, null until assigned.
                /// </summary>
                public static readonly DependencyProperty ProfileTypesProperty =
                    DependencyProperty.Register("ProfileTypes", typeof(Dictionary<int, string>), typeof(LocalProps), new UIPropertyMetadata(null));

                public Dictionary<int, string> ProfileTypes
                {
                    get { return (Dictionary<int, string>)GetValue(ProfileTypesProperty); }
                    set { SetValue(ProfileTypesProperty, value); }
                }

                /// <summary>
                /// Defaults to 0. Nothing here checks it against the keys in ProfileTypes.
                /// </summary>
                public static readonly DependencyProperty SelectedProfileTypeProperty =
                    DependencyProperty.Register("SelectedProfileType", typeof(int), typeof(LocalProps), new UIPropertyMetadata(0));

                public int SelectedProfileType
                {
                    get { return (int)GetValue(SelectedProfileTypeProperty); }
                    set { SetValue(SelectedProfileTypeProperty, value); }
                }

                /// <summary>
                /// Protected, so only this class or a subclass can set Messages. Other code gets
                /// the public read-only property through the key's DependencyProperty.
                /// </summary>
                protected static readonly DependencyPropertyKey MessagesProperty =
                        DependencyProperty.RegisterReadOnly("Messages", typeof(System.Collections.ObjectModel.ObservableCollection<MessageEntry>), typeof(LocalProps), new UIPropertyMetadata(null));
                /// <summary>
                /// Never null after construction, because the constructor assigns the collection.
                /// Callers add or remove entries instead of replacing the collection, and
                /// ObservableCollection raises a change notification on each add or remove.
                /// </summary>
                public System.Collections.ObjectModel.ObservableCollection<MessageEntry> Messages
                {
                    get { return (System.Collections.ObjectModel.ObservableCollection<MessageEntry>)GetValue(MessagesProperty.DependencyProperty); }
                }

                /// <summary>
                /// False by default, and nothing in this class sets it. Whatever code validates the
                /// settings must assign it.
                /// </summary>
                public static readonly DependencyProperty ConfigurationIsValidProperty =
                      DependencyProperty.Register("ConfigurationIsValid", typeof(bool), typeof(LocalProps), new PropertyMetadata(false));

                public bool ConfigurationIsValid
                {
                    get { return (bool)GetValue(ConfigurationIsValidProperty); }
                    set { SetValue(ConfigurationIsValidProperty, value); }
                }

                /// <summary>
                /// False by default. This class never changes it, so its value comes only from
                /// outside code.
                /// </summary>
                public static readonly DependencyProperty IsActiveWindowValidProperty =
                      DependencyProperty.Register("IsActiveWindowValid", typeof(bool), typeof(LocalProps), new PropertyMetadata(false));

                public bool IsActiveWindowValid
                {
                    get { return (bool)GetValue(IsActiveWindowValidProperty); }
                    set { SetValue(IsActiveWindowValidProperty, value); }
                }

                /// <summary>
                /// False by default and set only from outside this class.
                /// </summary>
                public static readonly DependencyProperty HasBatchProperty =
                      DependencyProperty.Register("HasBatch", typeof(bool), typeof(LocalProps), new PropertyMetadata(false));

                public bool HasBatch
                {
                    get { return (bool)GetValue(HasBatchProperty); }
                    set { SetValue(HasBatchProperty, value); }
                }

                /// <summary>
                /// False by default and set only from outside this class.
                /// </summary>
                public static readonly DependencyProperty HasWordProperty =
                      DependencyProperty.Register("HasWord", typeof(bool), typeof(LocalProps), new PropertyMetadata(false));

                public bool HasWord
                {
                    get { return (bool)GetValue(HasWordProperty); }
                    set { SetValue(HasWordProperty, value); }
                }

                /// <summary>
                /// False by default. It keeps its last assigned value until changed, so a reader
                /// cannot tell a fresh false from a failed operation without other state.
                /// </summary>
                public static readonly DependencyProperty OperationSuccessProperty =
                      DependencyProperty.Register("OperationSuccess", typeof(bool), typeof(LocalProps), new PropertyMetadata(false));

                public bool OperationSuccess
                {
                    get { return (bool)GetValue(OperationSuccessProperty); }
                    set { SetValue(OperationSuccessProperty, value); }
                }
            }

            /// <summary>
            /// The DataCtx constructor sets this to a new LocalProps, so it is non-null unless
            /// replaced. Assigning a different object replaces all input state and messages at
            /// once.
            /// </summary>
            public LocalProps LocalProperties
            {
                get { return (LocalProps)GetValue(LocalPropertiesProperty); }
                set { SetValue(LocalPropertiesProperty, value); }
            }

            /// <summary>
            /// Wrapper over FormRemovalProperty.
            /// </summary>
            public bool FormRemoval
            {
                get { return (bool)GetValue(FormRemovalProperty); }
                set { SetValue(FormRemovalProperty, value); }
            }

            /// <summary>
            /// Reads and writes the same dictionary instance the host assigned. Editing that
            /// dictionary in place raises no property change, because the property value itself
            /// does not change.
            /// </summary>
            public Dictionary<int, String> ImageFormRemovalTypes
            {
                get { return (Dictionary<int, string>)GetValue(ImageFormRemovalTypesProperty); }
                set { SetValue(ImageFormRemovalTypesProperty, value); }
            }

            /// <summary>
            /// As with the image map, in-place edits to this dictionary raise no property change.
            /// Only assigning a new dictionary does.
            /// </summary>
            public Dictionary<int, String> ProfileFormRemovalTypes
            {
                get { return (Dictionary<int, string>)GetValue(ProfileFormRemovalTypesProperty); }
                set { SetValue(ProfileFormRemovalTypesProperty, value); }
            }

            /// <summary>
            /// Wrapper over SelectedFormRemovalTypeProperty, default 0.
            /// </summary>
            public int SelectedFormRemovalType
            {
                get { return (int)GetValue(SelectedFormRemovalTypeProperty); }
                set { SetValue(SelectedFormRemovalTypeProperty, value); }
            }


            /// <summary>
            /// Wrapper over NoiseFilterProperty, default false.
            /// </summary>
            public bool NoiseFilter
            {
                get { return (bool)GetValue(NoiseFilterProperty); }
                set { SetValue(NoiseFilterProperty, value); }
            }

            /// <summary>
            /// Adding to the returned list raises no change notification, since List&lt;string&gt;
            /// does not report its edits. Assigning a new list does.
            /// </summary>
            public List<String> NoiseFilterCutoffValues
            {
                get { return (List<string>)GetValue(NoiseFilterCutoffValuesProperty); }
                set { SetValue(NoiseFilterCutoffValuesProperty, value); }
            }

            /// <summary>
            /// Wrapper over SelectedNoiseFilterCutoffValueProperty, default "".
            /// </summary>
            public string SelectedNoiseFilterCutoffValue
            {
                get { return (string)GetValue(SelectedNoiseFilterCutoffValueProperty); }
                set { SetValue(SelectedNoiseFilterCutoffValueProperty, value); }
            }

            /// <summary>
            /// As with the values list, only assigning a new list raises a property change.
            /// </summary>
            public List<string> NoiseFilterCutoffUnits
            {
                get { return (List<string>)GetValue(NoiseFilterCutoffUnitsProperty); }
                set { SetValue(NoiseFilterCutoffUnitsProperty, value); }
            }


            /// <summary>
            /// A map from a key string to a flag. It stays null until the host assigns it, because
            /// the DataCtx constructor leaves it unset.
            /// </summary>
            public Dictionary<string, bool> RoughnessStandards
            {
                get { return (Dictionary<string, bool>)GetValue(RoughnessStandardsProperty); }
                set { SetValue(RoughnessStandardsProperty, value); }
            }

            /// <summary>
            /// ISO 4287 Configuration.
            /// 
            /// </summary>
            public ISO4287 ISO4287Conf
            {
                // Set once by the DataCtx constructor and non-null afterward unless replaced.
                get { return (ISO4287)GetValue(ISO4287ConfProperty); }
                set { SetValue(ISO4287ConfProperty, value); }
            }

            /// <summary>
            /// ISO 13565 Configuration.
            /// 
            /// </summary>
            public ISO13565 ISO13565Conf
            {
                // Set once by the DataCtx constructor and non-null afterward unless replaced.
                get { return (ISO13565)GetValue(ISO13565ConfProperty); }
                set { SetValue(ISO13565ConfProperty, value); }
            }

            /// <summary>
            /// ISO 12085 Configuration.
            /// 
            /// </summary>
            public ISO12085 ISO12085Conf
            {
                // Set once by the DataCtx constructor and non-null afterward unless replaced.
                get { return (ISO12085)GetValue(ISO12085ConfProperty); }
                set { SetValue(ISO12085ConfProperty, value); }
            }

            /// <summary>
            /// MUFU Configuration.
            /// 
            /// </summary>
            public MUFU MUFUConf
            {
                // Set once by the DataCtx constructor and non-null afterward unless replaced.
                get { return (MUFU)GetValue(MUFUConfProperty); }
                set { SetValue(MUFUConfProperty, value); }
            }

            /// <summary>
            /// SPIP Legacy Configuration.
            /// 
            /// </summary>
            public SPIPLegacy SPIPLegacyConf
            {
                // Set once by the DataCtx constructor and non-null afterward unless replaced.
                get { return (SPIPLegacy)GetValue(SPIPLegacyConfProperty); }
                set { SetValue(SPIPLegacyConfProperty, value); }
            }

            /// <summary>
            /// New Plug-Ins Configuration.
            /// 
            /// </summary>
            public PlugIns PlugInsConf
            {
                // Set once by the DataCtx constructor and non-null afterward unless replaced.
                get { return (PlugIns)GetValue(PlugInsConfProperty); }
                set { SetValue(PlugInsConfProperty, value); }
            }


            /// <summary>
            /// Passes the pane to the base class and to each of the six standard contexts, then
            /// creates LocalProps. After it returns, every Conf property and LocalProperties are
            /// non-null, while the lists, dictionaries and RoughnessStandards keep their null
            /// defaults.
            /// </summary>
            public DataCtx(RoughnessPane parent)
                :
                base(parent)
            {
                // Set the different values
                //ISO 12085
                ISO12085Conf = new ISO12085(parent);
                //ISO 13565
                ISO13565Conf = new ISO13565(parent);
                //ISO 4287
                ISO4287Conf = new ISO4287(parent);
                //MUFU
                MUFUConf = new MUFU(parent);
                //SPIPLegacy
                SPIPLegacyConf = new SPIPLegacy(parent);
                //PlugIns
                PlugInsConf = new PlugIns(parent);

                // Created last. None of the standard contexts above reads it in the code shown, so
                // the order has no effect on them.
                LocalProperties = new LocalProps();
            }

            /// <summary>
            /// Configuration for ISO4287. It starts visible, enabled and collapsed, with the form
            /// filter off, all lists null, both selected strings "", and five cutoffs selected.
            /// </summary>
            public class ISO4287 : BaseDataContext
            {
                public ISO4287(RoughnessPane parent) : base(parent)
                {
                }

                /// <summary>
                /// Several nested classes register "IsVisible", "Enabled", "IsExpanded" and
                /// "Title". This does not clash, because a dependency property name must be unique
                /// only per owner type, and each registration names its own class.
                /// </summary>
                public static readonly DependencyProperty IsVisibleProperty =
                        DependencyProperty.Register("IsVisible", typeof(bool), typeof(ISO4287), new PropertyMetadata(true));

                public bool IsVisible
                {
                    get { return (bool)GetValue(IsVisibleProperty); }
                    set { SetValue(IsVisibleProperty, value); }
                }

                /// <summary>
                /// Defaults to true here. ISO13565 is the one standard whose Enabled starts false.
                /// </summary>
                public static readonly DependencyProperty EnabledProperty =
                         DependencyProperty.Register("Enabled", typeof(bool), typeof(ISO4287), new PropertyMetadata(true));

                public bool Enabled
                {
                    get { return (bool)GetValue(EnabledProperty); }
                    set { SetValue(EnabledProperty, value); }
                }

                /// <summary>
                /// Starts collapsed. The same default applies to every standard class.
                /// </summary>
                public static readonly DependencyProperty IsExpandedProperty =
                         DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ISO4287), new PropertyMetadata(false));

                public bool IsExpanded
                {
                    get { return (bool)GetValue(IsExpandedProperty); }
                    set { SetValue(IsExpandedProperty, value ); }
                }

                /// <summary>
                /// The default title is the plain string "ISO4287". It is not taken from a
                /// localized resource, so it does not follow the culture set in the pane
                /// constructor.
                /// </summary>
                public static readonly DependencyProperty TitleProperty =
                    DependencyProperty.Register("Title", typeof(string), typeof(ISO4287), new PropertyMetadata("ISO4287"));

                public string Title
                {
                    get { return (string)GetValue(TitleProperty); }
                    set { SetValue(TitleProperty, value); }
                }

                /// <summary>
                /// Off by default. It is separate from the pane-wide FormRemoval flag on DataCtx,
                /// and nothing here links the two.
                /// </summary>
                public static readonly DependencyProperty FormFilterProperty =
                    DependencyProperty.Register("FormFilter", typeof(bool), typeof(ISO4287), new UIPropertyMetadata(false));

                public bool FormFilter
                {
                    get { return (bool)GetValue(FormFilterProperty); }
                    set { SetValue(FormFilterProperty, value); }
                }
                /// <summary>
                /// Candidate form filter cutoffs as strings, null until assigned.
                /// </summary>
                public static readonly DependencyProperty FormFilterCutoffValuesProperty =
                    DependencyProperty.Register("FormFilterCutoffValues", typeof(List<string>), typeof(ISO4287), new UIPropertyMetadata(null));

                public List<String> FormFilterCutoffValues
                {
                    get { return (List<string>)GetValue(FormFilterCutoffValuesProperty); }
                    set { SetValue(FormFilterCutoffValuesProperty, value); }
                }

                /// <summary>
                /// Defaults to "" and is not validated against FormFilterCutoffValues.
                /// </summary>
                public static readonly DependencyProperty SelectedFormFilterCutoffValueProperty =
                    DependencyProperty.Register("SelectedFormFilterCutoffValue", typeof(string), typeof(ISO4287), new UIPropertyMetadata(""));
                public string SelectedFormFilterCutoffValue
                {
                    get { return (string)GetValue(SelectedFormFilterCutoffValueProperty); }
                    set { SetValue(SelectedFormFilterCutoffValueProperty, value); }
                }

                /// <summary>
                /// Units for the form filter cutoff, kept apart from the values and null by
                /// default.
                /// </summary>
                public static readonly DependencyProperty FormFilterCutoffUnitsProperty =
                    DependencyProperty.Register("FormFilterCutoffUnits", typeof(List<string>), typeof(ISO4287), new PropertyMetadata(null));

                public List<string> FormFilterCutoffUnits
                {
                    get { return (List<string>)GetValue(FormFilterCutoffUnitsProperty); }
                    set { SetValue(FormFilterCutoffUnitsProperty, value); }
                }

                /// <summary>
                /// Wavelength cutoff candidates as strings, null by default.
                /// </summary>
                public static readonly DependencyProperty WaveLengthCutOffValuesProperty =
    DependencyProperty.Register("WaveLengthCutOffValues", typeof(List<string>), typeof(ISO4287), new PropertyMetadata(null));

                public List<String> WaveLengthCutOffValues
                {
                    get { return (List<string>)GetValue(WaveLengthCutOffValuesProperty); }
                    set { SetValue(WaveLengthCutOffValuesProperty, value); }
                }

                /// <summary>
                /// Defaults to "". Nothing checks it against WaveLengthCutOffValues.
                /// </summary>
                public static readonly DependencyProperty SelectedWaveLengthCutOffValueProperty =
                    DependencyProperty.Register("SelectedWaveLengthCutOffValue", typeof(string), typeof(ISO4287), new PropertyMetadata(""));
                public string SelectedWaveLengthCutOffValue
                {
                    get { return (string)GetValue(SelectedWaveLengthCutOffValueProperty); }
                    set { SetValue(SelectedWaveLengthCutOffValueProperty, value); }
                }

                /// <summary>
                /// Units list paired with the wavelength cutoff values. It defaults to null.
                /// </summary>
                public static readonly DependencyProperty WaveLengthCutOffUnitsProperty =
                    DependencyProperty.Register("WaveLengthCutOffUnits", typeof(List<string>), typeof(ISO4287), new PropertyMetadata(null));

                public List<string> WaveLengthCutOffUnits
                {
                    get { return (List<string>)GetValue(WaveLengthCutOffUnitsProperty); }
                    set { SetValue(WaveLengthCutOffUnitsProperty, value); }
                }

                /// <summary>
                /// Integer choices for the cutoff count, null until assigned.
                /// </summary>
                public static readonly DependencyProperty NumCutOffValuesProperty =
        DependencyProperty.Register("NumCutOffValues", typeof(List<int>), typeof(ISO4287), new PropertyMetadata(null));

                public List<int> NumCutOffValues
                {
                    get { return (List<int>)GetValue(NumCutOffValuesProperty); }
                    set { SetValue(NumCutOffValuesProperty, value); }
                }

                /// <summary>
                /// Defaults to 5, which is not checked against NumCutOffValues. The host should
                /// keep the default among the offered choices.
                /// </summary>
                public static readonly DependencyProperty SelectedNumCutOffsProperty =
                    DependencyProperty.Register("SelectedNumCutOffs", typeof(int), typeof(ISO4287), new PropertyMetadata(5));

                public int SelectedNumCutOffs
                {
                    get { return (int)GetValue(SelectedNumCutOffsProperty); }
                    set { SetValue(SelectedNumCutOffsProperty, value); }
                }
            }

            /// <summary>
            /// Configuration for ISO13565, with wavelength cutoff values, a selection, units and a
            /// cutoff count. Unlike ISO4287 it has no form filter and no list of cutoff counts,
            /// only the selected count.
            /// </summary>
            public class ISO13565 : BaseDataContext
            {
                public ISO13565(RoughnessPane parent) : base(parent)
                {
                }
                public static readonly DependencyProperty IsVisibleProperty =
                        DependencyProperty.Register("IsVisible", typeof(bool), typeof(ISO13565), new PropertyMetadata(true));

                public bool IsVisible
                {
                    get { return (bool)GetValue(IsVisibleProperty); }
                    set { SetValue(IsVisibleProperty, value); }
                }

                /// <summary>
                /// Defaults to false, unlike the other standard classes, so ISO13565 starts
                /// disabled until set.
                /// </summary>
                public static readonly DependencyProperty EnabledProperty =
                         DependencyProperty.Register("Enabled", typeof(bool), typeof(ISO13565), new PropertyMetadata(false));

                public bool Enabled
                {
                    get { return (bool)GetValue(EnabledProperty); }
                    set { SetValue(EnabledProperty, value); }
                }

                /// <summary>
                /// Starts collapsed, as in the other standards.
                /// </summary>
                public static readonly DependencyProperty IsExpandedProperty =
                         DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ISO13565), new PropertyMetadata(false));

                public bool IsExpanded
                {
                    get { return (bool)GetValue(IsExpandedProperty); }
                    set { SetValue(IsExpandedProperty, value); }
                }

                /// <summary>
                /// The fixed default title is "ISO13565".
                /// </summary>
                public static readonly DependencyProperty TitleProperty =
                    DependencyProperty.Register("Title", typeof(string), typeof(ISO13565), new PropertyMetadata("ISO13565"));

                public string Title
                {
                    get { return (string)GetValue(TitleProperty); }
                    set { SetValue(TitleProperty, value); }
                }

                /// <summary>
                /// Wavelength cutoff candidates as strings, null until assigned.
                /// </summary>
                public static readonly DependencyProperty WaveLengthCutOffValuesProperty =
            DependencyProperty.Register("WaveLengthCutOffValues", typeof(List<string>), typeof(ISO13565), new PropertyMetadata(null));

                public List<String> WaveLengthCutOffValues
                {
                    get { return (List<string>)GetValue(WaveLengthCutOffValuesProperty); }
                    set { SetValue(WaveLengthCutOffValuesProperty, value); }
                }

                /// <summary>
                /// Defaults to "" and is not checked against the list.
                /// </summary>
                public static readonly DependencyProperty SelectedWaveLengthCutOffValueProperty =
                    DependencyProperty.Register("SelectedWaveLengthCutOffValue", typeof(string), typeof(ISO13565), new PropertyMetadata(""));
                public string SelectedWaveLengthCutOffValue
                {
                    get { return (string)GetValue(SelectedWaveLengthCutOffValueProperty); }
                    set { SetValue(SelectedWaveLengthCutOffValueProperty, value); }
                }

                /// <summary>
                /// Units list for the wavelength cutoff, null by default.
                /// </summary>
                public static readonly DependencyProperty WaveLengthCutOffUnitsProperty =
                    DependencyProperty.Register("WaveLengthCutOffUnits", typeof(List<string>), typeof(ISO13565), new PropertyMetadata(null));

                public List<string> WaveLengthCutOffUnits
                {
                    get { return (List<string>)GetValue(WaveLengthCutOffUnitsProperty); }
                    set { SetValue(WaveLengthCutOffUnitsProperty, value); }
                }

                /// <summary>
                /// Defaults to 5. This class has no matching list of allowed counts.
                /// </summary>
                public static readonly DependencyProperty SelectedNumCutOffsProperty =
        DependencyProperty.Register("SelectedNumCutOffs", typeof(int), typeof(ISO13565), new PropertyMetadata(5));

                public int SelectedNumCutOffs
                {
                    get { return (int)GetValue(SelectedNumCutOffsProperty); }
                    set { SetValue(SelectedNumCutOffsProperty, value); }
                }
            }

            /// <summary>
            /// Configuration for ISO12085, with separate roughness and waviness limits, each as a
            /// list of string values, a selected value and a list of units. It has no cutoff count.
            /// </summary>
            public class ISO12085 : BaseDataContext
            {
                public ISO12085(RoughnessPane parent) : base(parent)
                {
                }

                public static readonly DependencyProperty IsVisibleProperty =
                        DependencyProperty.Register("IsVisible", typeof(bool), typeof(ISO12085), new PropertyMetadata(true));

                public bool IsVisible
                {
                    get { return (bool)GetValue(IsVisibleProperty); }
                    set { SetValue(IsVisibleProperty, value); }
                }

                /// <summary>
                /// Defaults to true.
                /// </summary>
                public static readonly DependencyProperty EnabledProperty =
                         DependencyProperty.Register("Enabled", typeof(bool), typeof(ISO12085), new PropertyMetadata(true));

                public bool Enabled
                {
                    get { return (bool)GetValue(EnabledProperty); }
                    set { SetValue(EnabledProperty, value); }
                }

                /// <summary>
                /// Starts collapsed.
                /// </summary>
                public static readonly DependencyProperty IsExpandedProperty =
                         DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ISO12085), new PropertyMetadata(false));

                public bool IsExpanded
                {
                    get { return (bool)GetValue(IsExpandedProperty); }
                    set { SetValue(IsExpandedProperty, value); }
                }

                /// <summary>
                /// The fixed default title is "ISO12085".
                /// </summary>
                public static readonly DependencyProperty TitleProperty =
                         DependencyProperty.Register("Title", typeof(string), typeof(ISO12085), new PropertyMetadata("ISO12085"));

                public string Title
                {
                    get { return (string)GetValue(TitleProperty); }
                    set { SetValue(TitleProperty, value); }
                }

                /// <summary>
                /// Roughness limit candidates as strings, null until assigned.
                /// </summary>
                public static readonly DependencyProperty RoughnessLimitValuesProperty =
            DependencyProperty.Register("RoughnessLimitValues", typeof(List<string>), typeof(ISO12085), new PropertyMetadata(null));

                public List<String> RoughnessLimitValues
                {
                    get { return (List<string>)GetValue(RoughnessLimitValuesProperty); }
                    set { SetValue(RoughnessLimitValuesProperty, value); }
                }

                /// <summary>
                /// Defaults to "" and is independent of the waviness selection.
                /// </summary>
                public static readonly DependencyProperty SelectedRoughnessLimitValueProperty =
                    DependencyProperty.Register("SelectedRoughnessLimitValue", typeof(string), typeof(ISO12085), new PropertyMetadata(""));
                public string SelectedRoughnessLimitValue
                {
                    get { return (string)GetValue(SelectedRoughnessLimitValueProperty); }
                    set { SetValue(SelectedRoughnessLimitValueProperty, value); }
                }

                /// <summary>
                /// Units list for the roughness limit, null by default.
                /// </summary>
                public static readonly DependencyProperty RoughnessLimitUnitsProperty =
                    DependencyProperty.Register("RoughnessLimitUnits", typeof(List<string>), typeof(ISO12085), new PropertyMetadata(null));

                public List<string> RoughnessLimitUnits
                {
                    get { return (List<string>)GetValue(RoughnessLimitUnitsProperty); }
                    set { SetValue(RoughnessLimitUnitsProperty, value); }
                }

                /// <summary>
                /// Waviness limit candidates as strings, null until assigned.
                /// </summary>
                public static readonly DependencyProperty WavinessLimitValuesProperty =
            DependencyProperty.Register("WavinessLimitValues", typeof(List<string>), typeof(ISO12085), new PropertyMetadata(null));

                public List<String> WavinessLimitValues
                {
                    get { return (List<string>)GetValue(WavinessLimitValuesProperty); }
                    set { SetValue(WavinessLimitValuesProperty, value); }
                }

                /// <summary>
                /// Defaults to "". It is not checked against WavinessLimitValues.
                /// </summary>
                public static readonly DependencyProperty SelectedWavinessLimitValueProperty =
                    DependencyProperty.Register("SelectedWavinessLimitValue", typeof(string), typeof(ISO12085), new PropertyMetadata(""));
                public string SelectedWavinessLimitValue
                {
                    get { return (string)GetValue(SelectedWavinessLimitValueProperty); }
                    set { SetValue(SelectedWavinessLimitValueProperty, value); }
                }

                /// <summary>
                /// Units list for the waviness limit, null by default.
                /// </summary>
                public static readonly DependencyProperty WavinessLimitUnitsProperty =
                    DependencyProperty.Register("WavinessLimitUnits", typeof(List<string>), typeof(ISO12085), new PropertyMetadata(null));

                public List<string> WavinessLimitUnits
                {
                    get { return (List<string>)GetValue(WavinessLimitUnitsProperty); }
                    set { SetValue(WavinessLimitUnitsProperty, value); }
                }
            }

            /// <summary>
            /// Configuration for MUFU. Three code-to-label dictionaries each have an int selection,
            /// and wavelength cutoff values, units and cutoff counts follow the ISO4287 pattern.
            /// </summary>
            public class MUFU : BaseDataContext
            {
                public MUFU(RoughnessPane parent) : base(parent)
                {
                }

                public static readonly DependencyProperty IsVisibleProperty =
                        DependencyProperty.Register("IsVisible", typeof(bool), typeof(MUFU), new PropertyMetadata(true));

                public bool IsVisible
                {
                    get { return (bool)GetValue(IsVisibleProperty); }
                    set { SetValue(IsVisibleProperty, value); }
                }

                /// <summary>
                /// Defaults to true.
                /// </summary>
                public static readonly DependencyProperty EnabledProperty =
                         DependencyProperty.Register("Enabled", typeof(bool), typeof(MUFU), new PropertyMetadata(true));

                public bool Enabled
                {
                    get { return (bool)GetValue(EnabledProperty); }
                    set { SetValue(EnabledProperty, value); }
                }

                /// <summary>
                /// Starts collapsed.
                /// </summary>
                public static readonly DependencyProperty IsExpandedProperty =
                         DependencyProperty.Register("IsExpanded", typeof(bool), typeof(MUFU), new PropertyMetadata(false));

                public bool IsExpanded
                {
                    get { return (bool)GetValue(IsExpandedProperty); }
                    set { SetValue(IsExpandedProperty, value); }
                }

                /// <summary>
                /// The fixed default title is "MUFU".
                /// </summary>
                public static readonly DependencyProperty TitleProperty =
                         DependencyProperty.Register("Title", typeof(string), typeof(MUFU), new PropertyMetadata("MUFU"));

                public string Title
                {
                    get { return (string)GetValue(TitleProperty); }
                    set { SetValue(TitleProperty, value); }
                }

                /// <summary>
                /// Code-to-label map of filter types, null until assigned.
                /// </summary>
                public static readonly DependencyProperty FilterTypeProperty =
            DependencyProperty.Register("FilterType", typeof(Dictionary<int, string>), typeof(MUFU), new PropertyMetadata(null));

                public Dictionary<int, String> FilterType
                {
                    get { return (Dictionary<int, string>)GetValue(FilterTypeProperty); }
                    set { SetValue(FilterTypeProperty, value); }
                }

                /// <summary>
                /// Defaults to 1, while the other int selections in this file default to 0. That
                /// key must exist in FilterType for a lookup by key to find it.
                /// </summary>
                public static readonly DependencyProperty SelectedFilterTypeProperty =
                    DependencyProperty.Register("SelectedFilterType", typeof(int), typeof(MUFU), new PropertyMetadata(1));

                public int SelectedFilterType
                {
                    get { return (int)GetValue(SelectedFilterTypeProperty); }
                    set { SetValue(SelectedFilterTypeProperty, value); }
                }

                /// <summary>
                /// Code-to-label map for the closing cutoff ratio, null until assigned.
                /// </summary>
                public static readonly DependencyProperty ClosingCutOffRatioProperty =
            DependencyProperty.Register("ClosingCutOffRatio", typeof(Dictionary<int, string>), typeof(MUFU), new PropertyMetadata(null));

                public Dictionary<int, String> ClosingCutOffRatio
                {
                    get { return (Dictionary<int, string>)GetValue(ClosingCutOffRatioProperty); }
                    set { SetValue(ClosingCutOffRatioProperty, value); }
                }

                /// <summary>
                /// Defaults to 0 and is not checked against the ClosingCutOffRatio keys.
                /// </summary>
                public static readonly DependencyProperty SelectedClosingCutOffRatioProperty =
                    DependencyProperty.Register("SelectedClosingCutOffRatio", typeof(int), typeof(MUFU), new PropertyMetadata(0));

                public int SelectedClosingCutOffRatio
                {
                    get { return (int)GetValue(SelectedClosingCutOffRatioProperty); }
                    set { SetValue(SelectedClosingCutOffRatioProperty, value); }
                }

                /// <summary>
                /// Code-to-label map for the robust seed, null until assigned.
                /// </summary>
                public static readonly DependencyProperty RobustSeedProperty =
            DependencyProperty.Register("RobustSeed", typeof(Dictionary<int, string>), typeof(MUFU), new PropertyMetadata(null));

                public Dictionary<int, String> RobustSeed
                {
                    get { return (Dictionary<int, string>)GetValue(RobustSeedProperty); }
                    set { SetValue(RobustSeedProperty, value); }
                }

                /// <summary>
                /// Defaults to 0 and is not checked against the RobustSeed keys.
                /// </summary>
                public static readonly DependencyProperty SelectedRobustSeedProperty =
                    DependencyProperty.Register("SelectedRobustSeed", typeof(int), typeof(MUFU), new PropertyMetadata(0));

                public int SelectedRobustSeed
                {
                    get { return (int)GetValue(SelectedRobustSeedProperty); }
                    set { SetValue(SelectedRobustSeedProperty, value); }
                }

                /// <summary>
                /// Wavelength cutoff candidates as strings, null until assigned.
                /// </summary>
                public static readonly DependencyProperty WaveLengthCutOffValuesProperty =
            DependencyProperty.Register("WaveLengthCutOffValues", typeof(List<string>), typeof(MUFU), new PropertyMetadata(null));

                public List<String> WaveLengthCutOffValues
                {
                    get { return (List<string>)GetValue(WaveLengthCutOffValuesProperty); }
                    set { SetValue(WaveLengthCutOffValuesProperty, value); }
                }

                /// <summary>
                /// Defaults to "".
                /// </summary>
                public static readonly DependencyProperty SelectedWaveLengthCutOffValueProperty =
                    DependencyProperty.Register("SelectedWaveLengthCutOffValue", typeof(string), typeof(MUFU), new PropertyMetadata(""));
                public string SelectedWaveLengthCutOffValue
                {
                    get { return (string)GetValue(SelectedWaveLengthCutOffValueProperty); }
                    set { SetValue(SelectedWaveLengthCutOffValueProperty, value); }
                }

                /// <summary>
                /// Units list for the wavelength cutoff, null by default.
                /// </summary>
                public static readonly DependencyProperty WaveLengthCutOffUnitsProperty =
                    DependencyProperty.Register("WaveLengthCutOffUnits", typeof(List<string>), typeof(MUFU), new PropertyMetadata(null));

                public List<string> WaveLengthCutOffUnits
                {
                    get { return (List<string>)GetValue(WaveLengthCutOffUnitsProperty); }
                    set { SetValue(WaveLengthCutOffUnitsProperty, value); }
                }

                /// <summary>
                /// Integer choices for the cutoff count, null until assigned.
                /// </summary>
                public static readonly DependencyProperty NumCutOffValuesProperty =
       DependencyProperty.Register("NumCutOffValues", typeof(List<int>), typeof(MUFU), new PropertyMetadata(null));

                public List<int> NumCutOffValues
                {
                    get { return (List<int>)GetValue(NumCutOffValuesProperty); }
                    set { SetValue(NumCutOffValuesProperty, value); }
                }

                /// <summary>
                /// Defaults to 5, the same default as the other standards that have a cutoff count.
                /// </summary>
                public static readonly DependencyProperty SelectedNumCutOffsProperty =
                    DependencyProperty.Register("SelectedNumCutOffs", typeof(int), typeof(MUFU), new PropertyMetadata(5));

                public int SelectedNumCutOffs
                {
                    get { return (int)GetValue(SelectedNumCutOffsProperty); }
                    set { SetValue(SelectedNumCutOffsProperty, value); }
                }
            }

            /// <summary>
            /// Holds only the four properties shared by all standards. It has no options of its
            /// own.
            /// </summary>
            public class SPIPLegacy : BaseDataContext
            {
                public SPIPLegacy(RoughnessPane parent) : base(parent)
                {
                }


                public static readonly DependencyProperty IsVisibleProperty =
                        DependencyProperty.Register("IsVisible", typeof(bool), typeof(SPIPLegacy), new PropertyMetadata(true));

                public bool IsVisible
                {
                    get { return (bool)GetValue(IsVisibleProperty); }
                    set { SetValue(IsVisibleProperty, value); }
                }

                /// <summary>
                /// Defaults to true.
                /// </summary>
                public static readonly DependencyProperty EnabledProperty =
                         DependencyProperty.Register("Enabled", typeof(bool), typeof(SPIPLegacy), new PropertyMetadata(true));

                public bool Enabled
                {
                    get { return (bool)GetValue(EnabledProperty); }
                    set { SetValue(EnabledProperty, value); }
                }

                /// <summary>
                /// Starts collapsed.
                /// </summary>
                public static readonly DependencyProperty IsExpandedProperty =
                         DependencyProperty.Register("IsExpanded", typeof(bool), typeof(SPIPLegacy), new PropertyMetadata(false));

                public bool IsExpanded
                {
                    get { return (bool)GetValue(IsExpandedProperty); }
                    set { SetValue(IsExpandedProperty, value); }
                }

                /// <summary>
                /// The default title is "SPIP Classic", which differs from the class name.
                /// </summary>
                public static readonly DependencyProperty TitleProperty =
                    DependencyProperty.Register("Title", typeof(string), typeof(SPIPLegacy), new PropertyMetadata("SPIP Classic"));

                public string Title
                {
                    get { return (string)GetValue(TitleProperty); }
                    set { SetValue(TitleProperty, value); }
                }
            }

            /// <summary>
            /// Like SPIPLegacy, carries only visibility, enabled, expanded and title.
            /// </summary>
            public class PlugIns : BaseDataContext
            {
                public PlugIns(RoughnessPane parent) : base(parent)
                {
                }

                public static readonly DependencyProperty IsVisibleProperty =
                        DependencyProperty.Register("IsVisible", typeof(bool), typeof(PlugIns), new PropertyMetadata(true));

                public bool IsVisible
                {
                    get { return (bool)GetValue(IsVisibleProperty); }
                    set { SetValue(IsVisibleProperty, value); }
                }

                /// <summary>
                /// Defaults to true.
                /// </summary>
                public static readonly DependencyProperty EnabledProperty =
                         DependencyProperty.Register("Enabled", typeof(bool), typeof(PlugIns), new PropertyMetadata(true));

                public bool Enabled
                {
                    get { return (bool)GetValue(EnabledProperty); }
                    set { SetValue(EnabledProperty, value); }
                }

                /// <summary>
                /// Starts collapsed.
                /// </summary>
                public static readonly DependencyProperty IsExpandedProperty =
                         DependencyProperty.Register("IsExpanded", typeof(bool), typeof(PlugIns), new PropertyMetadata(false));

                public bool IsExpanded
                {
                    get { return (bool)GetValue(IsExpandedProperty); }
                    set { SetValue(IsExpandedProperty, value); }
                }

                /// <summary>
                /// The fixed default title is "PlugIns".
                /// </summary>
                public static readonly DependencyProperty TitleProperty =
                    DependencyProperty.Register("Title", typeof(string), typeof(PlugIns), new PropertyMetadata("PlugIns"));

                public string Title
                {
                    get { return (string)GetValue(TitleProperty); }
                    set { SetValue(TitleProperty, value); }
                }
            }
        }

        /// <summary>
        /// Set the basic interface data
        /// </summary>
        /// <param name="name">
        /// Profile/Image profile name.
        /// </param>
        /// <param name="xRange">
        /// Length of x range of profile/image.
        /// </param>
        /// <param name="unit">
        /// Unit used on x-range.
        /// </param>
        /// <param name="dataType">
        /// Data type: EImageData or EProfileData.
        /// </param>
        public void SetInputData(string name, double xRange, string unit, DataCtx.EDataType dataType)
        {
            // Reads TheDataContext and LocalProperties without null checks, so both must still be
            // set. The constructors guarantee this unless a caller replaced one with null.
            TheDataContext.LocalProperties.InputProfile = name;
            // No range check is made, so zero or negative values are stored as given. The value is
            // formatted for display with the element Language chosen in the constructor.
            TheDataContext.LocalProperties.XRange = xRange;
            TheDataContext.LocalProperties.XUnit = unit;
            // Written last, so any listener reacting to a DataType change already sees the new
            // name, range and unit. Example: SetInputData("a", 12.5, "µm", EProfileData) leaves
            // XRange 12.5 and then switches DataType from ENoData to EProfileData.
            TheDataContext.LocalProperties.DataType = dataType;
        }

        /// <summary>
        /// Raised with only the sender. The routed event arguments are dropped and the event is not
        /// marked handled.
        /// </summary>
        public event EventHandlers.ButtonClickHandler OnCurvesClicked;

        /// <summary>
        /// Relays the click to OnCurvesClicked and does nothing when no one subscribes.
        /// </summary>
        private void OnCurvesClick(object sender, RoutedEventArgs e)
        {
            if (OnCurvesClicked != null)
                OnCurvesClicked(sender);
        }

        /// <summary>
        /// Raised with only the sender, the same way as the other button events.
        /// </summary>
        public event EventHandlers.ButtonClickHandler OnParametersClicked;

        /// <summary>
        /// Relays the click to OnParametersClicked and does nothing without subscribers.
        /// </summary>
        private void OnParametersClick(object sender, RoutedEventArgs e)
        {
            if (OnParametersClicked != null)
                OnParametersClicked(sender);
        }

        /// <summary>
        /// Raised with only the sender.
        /// </summary>
        public event EventHandlers.ButtonClickHandler OnProfileSetClicked;

        /// <summary>
        /// Relays the click to OnProfileSetClicked and does nothing without subscribers.
        /// </summary>
        private void OnProfileSetClick(object sender, RoutedEventArgs e)
        {
            if (OnProfileSetClicked != null)
                OnProfileSetClicked(sender);
        }

        /// <summary>
        /// Raised with only the sender. Nothing here checks ConfigurationIsValid before raising it.
        /// </summary>
        public event EventHandlers.ButtonClickHandler OnCalculateClicked;

        /// <summary>
        /// Relays the click to OnCalculateClicked and does nothing without subscribers.
        /// </summary>
        private void OnCalculateClick(object sender, RoutedEventArgs e)
        {
            if (OnCalculateClicked != null)
                OnCalculateClicked(sender);
        }

        /// <summary>
        /// Expects the sender's visual children to be a Grid at index 0 and a TextBlock at index 1.
        /// If either cast fails, nothing changes. GetChild throws if the sender has fewer than two
        /// visual children.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            Grid rowGrid = VisualTreeHelper.GetChild(sender as DependencyObject, 0) as Grid;
            TextBlock block = VisualTreeHelper.GetChild(sender as DependencyObject, 1) as TextBlock;
            if (rowGrid != null && block != null)
            {
                // Copies the width once, when Loaded fires. A later resize of rowGrid does not
                // update the TextBlock. Example: if rowGrid.ActualWidth is 240 at load,
                // block.Width stays 240.
                block.Width = rowGrid.ActualWidth;
            }
        }

        #endregion

        #region "Accessory methods"
        /// <summary>
        /// Raised with the Tag found for the element in question, or null when no element up the
        /// tree has a non-empty Tag.
        /// </summary>
        public event HelpPressedHandler OnHelpPressed;

        /// <summary>
        /// Does nothing without subscribers, so the focus lookup and tree walk are skipped. It
        /// passes this pane as the focus scope to query.
        /// </summary>
        public void HandleHelp()
        {
            if (OnHelpPressed != null)
            {
                // May be null, or an element that is not a FrameworkElement. In both cases the
                // cast yields null, FindTag returns null, and handlers receive null.
                IInputElement focused_element = FocusManager.GetFocusedElement(this);
                object tag = FindTag(focused_element as FrameworkElement);
                OnHelpPressed(tag);
            }
        }

        /// <summary>
        /// Climbs from the given element until it finds a Tag that is non-null and whose ToString
        /// is non-empty. At each step it takes the logical parent first and falls back to the
        /// visual parent, which also crosses template boundaries where Parent is null. It returns
        /// the Tag object itself, not its text. Example: a TextBox with no Tag, inside a StackPanel
        /// whose Tag is "", inside a Grid whose Tag is "Help1", yields the Grid's Tag. A null
        /// input, or reaching the root with no match, yields null.
        /// </summary>
        private object FindTag(FrameworkElement fe)
        {
            while (fe != null && (fe.Tag == null || fe.Tag.ToString().Length == 0))
            {
                FrameworkElement parent = fe.Parent as FrameworkElement;
                if (parent == null)
                    parent = VisualTreeHelper.GetParent(fe) as FrameworkElement;
                fe = parent;
            }
            if (fe != null)
                return fe.Tag;
            return null;
        }


        /// <summary>
        /// Raised with only the sender when the Word menu option is clicked. Nothing here checks
        /// HasWord.
        /// </summary>
        public event EventHandlers.ButtonClickHandler OnWordReportClicked;

        /// <summary>
        /// Relays the menu click to OnWordReportClicked and does nothing without subscribers.
        /// </summary>
        private void ToWordMenuOption_Click(object sender, RoutedEventArgs e)
        {
            if (OnWordReportClicked != null)
                OnWordReportClicked(sender);
        }

        /// <summary>
        /// Raised with only the sender when the HTML menu option is clicked.
        /// </summary>
        public event EventHandlers.ButtonClickHandler OnHTMLReportClicked;

        /// <summary>
        /// Relays the menu click to OnHTMLReportClicked and does nothing without subscribers.
        /// </summary>
        private void ToHTMLMenuOption_Click(object sender, RoutedEventArgs e)
        {
            if (OnHTMLReportClicked != null)
                OnHTMLReportClicked(sender);
        }

        #endregion


        /// <summary>
        /// The element that most recently became visible through ToolTip_IsVisibleChanged, or null.
        /// PreviewF1 reads it, and only that handler writes it.
        /// </summary>
        private object _currentToolTipSourceElement = null;

        /// <summary>
        /// Returns true only when it found a tooltip's target and raised OnHelpPressed. It returns
        /// false when there are no subscribers, no recorded tooltip, or the recorded element's top
        /// logical ancestor is not a Popup with a FrameworkElement placement target. A false result
        /// leaves F1 for the caller to handle some other way.
        /// </summary>
        public bool PreviewF1()
        {
            if (OnHelpPressed == null || _currentToolTipSourceElement == null)
                return false;

            // Stays null unless the Popup check below finds a placement target, and null here
            // makes the method return false.
            FrameworkElement fe = null;
            // The recorded object may not be a FrameworkElement, in which case focus is null and
            // the method returns false.
            FrameworkElement focus = _currentToolTipSourceElement as FrameworkElement;

            if (focus != null)
            {
                // Roll up until we have a target
                while (focus.Parent != null)
                    focus = focus.Parent as FrameworkElement;
                // A ToolTip is shown inside a Popup, so reaching a Popup at the top of the logical
                // chain identifies the element the tooltip belongs to through PlacementTarget.
                Popup popup = focus as Popup;
                if (popup != null)
                    fe = popup.PlacementTarget as FrameworkElement;
            }

            if (fe == null)
                return false;

            // Starts the Tag search at the tooltip's owner, not at the tooltip. Help therefore
            // reflects the control the user is pointing at rather than the one holding focus.
            object tag = FindTag(fe);
            OnHelpPressed(tag);
            return true;
        }

        /// <summary>
        /// Keeps _currentToolTipSourceElement on the element that became visible last. On hide it
        /// clears the field only if the hiding element is the one recorded. Example: tooltip A
        /// shows, then B shows, then A hides, and the field still holds B.
        /// </summary>
        private void ToolTip_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Getting currently set tooltip elemnt 
            if ((bool)e.NewValue == true)
                _currentToolTipSourceElement = sender;
            else
            {
                // Removing it
                if (_currentToolTipSourceElement == sender)
                    _currentToolTipSourceElement = null;
            }
        }
    }
}
