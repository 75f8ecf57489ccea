/*
 * Loads UTF-8 JSON bytes into a Json.NET token tree held in DataContext and lets the user browse,
 * edit, add, remove, copy, paste and search tokens through routed commands, with RootTreeview as
 * the tree whose items are matched against those tokens. Setting Body parses the bytes, swaps
 * DataContext and snapshots the serialized form into OriginalBody; IsDirty then compares fresh
 * serializations against that snapshot, and reading Body serializes the current tree. Each command
 * is a RoutedUICommand created in the constructor and bound to this control, and most of the
 * editing commands refuse to run while IsReadOnly is set. Single-token edits go through EditToken,
 * which fills EditedJToken and shows the edit panel, and OkCommand writes the result back with
 * Replace. After array edits, RefreshTreeViewItem swaps in a deep clone and ExpandTreeViewItem
 * re-opens the path to it, waiting for item containers to be generated when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Net;

namespace ShowConfig.JsonEditor
{
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_DragTranslateTransform", Type = typeof(TranslateTransform))]
    public partial class JsonEditorControl : UserControl
    {
        #region Fields

        //
        // このクラスの使い方。
        //
        // (1) IsReadOnlyプロパティにtrueをセットすると読取り専用にする
        // (2) Bodyプロパティにバイト型配列をセットすると、それをJSON形式と解釈し解析する
        // (3) Bodyプロパティから、編集したJSON形式のバイト型配列を得ることができる
        //


        public static readonly DependencyProperty EditedJTokenProperty =
            DependencyProperty.Register("EditedJToken", typeof(EditedJToken), typeof(JsonEditorControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to false. When true, every CanExecute handler that checks it disables its
        /// command, so edit, remove, paste, new-item, OK and Cancel are all unavailable, while
        /// copy, search and navigation still work.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(JsonEditorControl),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Starts Collapsed. EditToken sets it to Visible when a token is opened for editing, and
        /// OK or Cancel set it back to Collapsed.
        /// </summary>
        public static readonly DependencyProperty EditValueVisibilityProperty =
            DependencyProperty.Register("EditValueVisibility", typeof(Visibility), typeof(JsonEditorControl),
            new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Search_Executed sets this to Visible, the toggle command switches it, and assigning Body
        /// collapses it again.
        /// </summary>
        public static readonly DependencyProperty SearchResultsVisbilityProperty =
            DependencyProperty.Register("SearchResultsVisbility", typeof(Visibility), typeof(JsonEditorControl),
            new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Search_Executed sets this to true before the recursive search and to false afterward,
        /// within the same call.
        /// </summary>
        public static readonly DependencyProperty IsSearchingProperty =
            DependencyProperty.Register("IsSearching", typeof(bool), typeof(JsonEditorControl),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Holds the list produced by the last search; assigning Body resets it to null.
        /// </summary>
        public static readonly DependencyProperty FoundItemsProperty =
            DependencyProperty.Register("FoundItems", typeof(IEnumerable<JToken>), typeof(JsonEditorControl),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Starts false and is written only by the completion handler in CheckUpdateAvailable.
        /// </summary>
        public static readonly DependencyProperty IsUpdateAvailableProperty =
            DependencyProperty.Register("IsUpdateAvailable", typeof(bool), typeof(JsonEditorControl),
            new UIPropertyMetadata(false));

        #endregion

        #region Properties

        /// <summary>
        /// Looked up by name in OnApplyTemplate; it stays null if no element with that name exists,
        /// and the drag handler then does nothing.
        /// </summary>
        private TranslateTransform DragTranslateTransform { get; set; }
        private Thumb DragThumb { get; set; }
        /// <summary>
        /// Serialized snapshot taken by UnsetDirtyFlag. IsDirty compares the current serialization
        /// with it, so it must be set before IsDirty is read.
        /// </summary>
        public byte[] OriginalBody { get; set; }

        /// <summary>
        /// Raw JSON as UTF-8 bytes. Reading serializes the current DataContext; writing replaces
        /// the whole tree and resets search and dirty state.
        /// </summary>
        public byte[] Body
        {
            get
            {
                // Yields null when DataContext is not a JToken, for example before any body has
                // been set.
                return ToByteArray(DataContext as JToken);
            }

            set
            {
                // Reads the first root container before DataContext changes, so the same container
                // object is deselected before the swap and reselected after it.
                var treeViewItem = RootTreeview.Items[0] as TreeViewItem;
                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = false;
                }

                // Bytes that fail to parse, or that deserialize to something other than a JToken,
                // leave DataContext null.
                DataContext = ToJToken(value);

                if (treeViewItem != null)
                {
                    treeViewItem.IsSelected = true;
                }

                // Results from an earlier search point into the old tree, so they are cleared
                // along with the results panel.
                FoundItems = null;
                SearchResultsVisbility = Visibility.Collapsed;
                // Takes the new snapshot only after DataContext has been replaced, so a freshly
                // loaded body reports IsDirty as false.
                UnsetDirtyFlag();
            }
        }

        public EditedJToken EditedJToken
        {
            get { return (EditedJToken)GetValue(EditedJTokenProperty); }
            set { SetValue(EditedJTokenProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Compares full serialized bytes instead of tracking edits. An edit that is later undone
        /// by hand therefore counts as clean again.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (DataContext != null)
                {
                    byte[] currentBody = ToByteArray(DataContext as JToken);
                    // Both sides are produced by ToByteArray from the same ToString form, so
                    // formatting differences cannot by themselves make the tree look dirty.
                    return !OriginalBody.SequenceEqual(currentBody);
                }
                return false;
            }
        }

        public Visibility EditValueVisibility
        {
            get { return (Visibility)GetValue(EditValueVisibilityProperty); }
            set { SetValue(EditValueVisibilityProperty, value); }
        }

        public Visibility SearchResultsVisbility
        {
            get { return (Visibility)GetValue(SearchResultsVisbilityProperty); }
            set { SetValue(SearchResultsVisbilityProperty, value); }
        }

        public bool IsSearching
        {
            get { return (bool)GetValue(IsSearchingProperty); }
            set { SetValue(IsSearchingProperty, value); }
        }

        public IEnumerable<JToken> FoundItems
        {
            get { return (IEnumerable<JToken>)GetValue(FoundItemsProperty); }
            set { SetValue(FoundItemsProperty, value); }
        }

        public bool IsUpdateAvailable
        {
            get { return (bool)GetValue(IsUpdateAvailableProperty); }
            set { SetValue(IsUpdateAvailableProperty, value); }
        }

        #endregion
        #region Commands

        //EditProperty
        public static readonly DependencyProperty EditPropertyCommandProperty =
            DependencyProperty.Register("EditPropertyCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        /// <summary>
        /// Each command property holds a RoutedUICommand instance created in the constructor. That
        /// instance is what the CommandBinding on this control listens for.
        /// </summary>
        public RoutedUICommand EditPropertyCommand
        {
            get { return (RoutedUICommand)GetValue(EditPropertyCommandProperty); }
            set { SetValue(EditPropertyCommandProperty, value); }
        }

        /// <summary>
        /// The parameter is expected to be the JProperty to edit. Anything else becomes null, and
        /// EditToken ignores null.
        /// </summary>
        private void EditProperty_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jproperty = e.Parameter as JProperty;
            EditToken(jproperty);
        }

        /// <summary>
        /// Like most CanExecute handlers here, this one only reads IsReadOnly and does not inspect
        /// the parameter.
        /// </summary>
        private void EditProperty_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsReadOnly;
        }

        //EditValue
        public static readonly DependencyProperty EditValueCommandProperty =
            DependencyProperty.Register("EditValueCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand EditValueCommand
        {
            get { return (RoutedUICommand)GetValue(EditValueCommandProperty); }
            set { SetValue(EditValueCommandProperty, value); }
        }

        private void EditValue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jvalue = e.Parameter as JValue;
            EditToken(jvalue);
        }

        private void EditValue_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsReadOnly;
        }

        //Remove
        public static readonly DependencyProperty RemoveCommandProperty =
            DependencyProperty.Register("RemoveCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand RemoveCommand
        {
            get { return (RoutedUICommand)GetValue(RemoveCommandProperty); }
            set { SetValue(RemoveCommandProperty, value); }
        }

        /// <summary>
        /// Detaches the token from its parent. When the parent is an array that is not the root,
        /// that array is rebuilt so the tree shows the shortened list.
        /// </summary>
        private void Remove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            JToken parent = null;
            if (jtoken != null)
            {
                // The parent is captured before Remove, because after Remove the token no longer
                // points to it.
                parent = jtoken.Parent;
                jtoken.Remove();

                // The parent.Parent check keeps RefreshTreeViewItem away from the root array,
                // which has no parent in which it could be replaced.
                if (parent != null && parent is JArray && parent.Parent != null)
                {
                    RefreshTreeViewItem(parent);
                }
            }
        }

        /// <summary>
        /// CanExecute stays at its default false for a null parameter and for the root token, which
        /// has no parent, so the root can never be removed.
        /// </summary>
        private void Remove_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            if (jtoken != null)
            {
                if (jtoken.Parent != null)
                {
                    e.CanExecute = !IsReadOnly;
                }
            }
        }
        
        //RemoveAll
        public static readonly DependencyProperty RemoveAllCommandProperty =
            DependencyProperty.Register("RemoveAllCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand RemoveAllCommand
        {
            get { return (RoutedUICommand)GetValue(RemoveAllCommandProperty); }
            set { SetValue(RemoveAllCommandProperty, value); }
        }

        /// <summary>
        /// Accepts either a JProperty, whose value container is emptied, or a container passed
        /// directly. A property whose value is a primitive gives a null container, and nothing is
        /// cleared.
        /// </summary>
        private void RemoveAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jproperty = e.Parameter as JProperty;

            JContainer jContainer = null;
            if (jproperty != null)
            {
                jContainer = jproperty.Value as JContainer;
            }
            else
            {
                jContainer = e.Parameter as JContainer;
            }

            if (jContainer != null)
            {
                jContainer.RemoveAll();
            }

            // Only a property holding an array is refreshed afterward. A container passed directly
            // is cleared without a refresh.
            if (jproperty != null && jproperty.Value is JArray)
            {
                RefreshTreeViewItem(jproperty);
            }
        }

        /// <summary>
        /// Enabled only for a non-empty container. For example, a property whose value is [1,2]
        /// enables it, while one whose value is [] or a plain value leaves it disabled.
        /// </summary>
        private void RemoveAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var jproperty = e.Parameter as JProperty;

            JContainer jContainer = null;
            if (jproperty != null)
            {
                jContainer = jproperty.Value as JContainer;
            }
            else
            {
                jContainer = e.Parameter as JContainer;
            }

            if (jContainer != null)
            {
                e.CanExecute = !IsReadOnly && (jContainer.Count != 0);
            }
        }

        //Copy
        public static readonly DependencyProperty CopyCommandProperty =
            DependencyProperty.Register("CopyCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand CopyCommand
        {
            get { return (RoutedUICommand)GetValue(CopyCommandProperty); }
            set { SetValue(CopyCommandProperty, value); }
        }

        /// <summary>
        /// Tokens are copied as indented JSON, so an object copies as a multi-line block. Any other
        /// parameter is copied through its own ToString.
        /// </summary>
        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            if (jtoken != null)
            {
                Clipboard.SetText(jtoken.ToString(Formatting.Indented));
            }
            else
            {
                Clipboard.SetText(e.Parameter.ToString());
            }
        }

        private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        //Paste
        public static readonly DependencyProperty PasteCommandProperty =
            DependencyProperty.Register("PasteCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand PasteCommand
        {
            get { return (RoutedUICommand)GetValue(PasteCommandProperty); }
            set { SetValue(PasteCommandProperty, value); }
        }

        /// <summary>
        /// Parses the clipboard again at execution time. It resolves the target to a container,
        /// taking a property's value when the parameter is a JProperty, and then adds the parsed
        /// token to it.
        /// </summary>
        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            JToken jTokenClipBoard = GetJTokenFromClipBoard();

            JContainer jContainer = null;
            if (jtoken is JProperty)
            {
                jContainer = ((JProperty)jtoken).Value as JContainer;
            }
            else if (jtoken is JContainer)
            {
                jContainer = jtoken as JContainer;
            }

            if (jContainer != null)
            {
                // A bare object, array or value cannot sit directly inside a JObject, so it is
                // wrapped in a property with a generated name. For example, pasting 5 into
                // {"NewProperty":1} adds "NewProperty_1": 5.
                if (jContainer is JObject &&
                    (jTokenClipBoard is JObject || jTokenClipBoard is JArray || jTokenClipBoard is JValue))
                {
                    jContainer.Add(new JProperty(GetNewPropertyName(jContainer as JObject), jTokenClipBoard));
                }
                else
                {
                    // Reached for a clipboard JProperty going into an object, or for any token
                    // going into an array. Paste_CanExecute has already ruled out the combinations
                    // that this Add would not accept.
                    jContainer.Add(jTokenClipBoard);
                }

                // For an array target, the token that was passed in is refreshed. That is the
                // property itself when a property was the parameter, or the array when the array
                // was passed directly and has a parent.
                if (jContainer is JArray && jtoken.Parent != null)
                {
                    RefreshTreeViewItem(jtoken);
                }
            }
        }

        /// <summary>
        /// Parses the clipboard on every query, and any parse failure leaves the command disabled.
        /// The default is false until a target container and a clipboard token are both present.
        /// </summary>
        private void Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            JToken jTokenClipBoard = GetJTokenFromClipBoard();

            e.CanExecute = false;
            if (!IsReadOnly && jtoken != null && jTokenClipBoard != null)
            {
                if (jtoken is JProperty)
                {
                    jtoken = ((JProperty)jtoken).Value as JContainer;
                }

                if (jtoken is JContainer)
                {
                    if (jtoken is JObject)
                    {
                        // A clipboard property is allowed into an object only when
                        // IsExistingProperty reports no clash. Bare objects, arrays and values are
                        // always allowed, because Paste_Executed wraps them under a generated
                        // name.
                        e.CanExecute =
                            ((jTokenClipBoard is JProperty && !(jtoken as JObject).IsExistingProperty(jTokenClipBoard)) ||
                            (jTokenClipBoard is JObject || jTokenClipBoard is JArray || jTokenClipBoard is JValue));
                    }
                    else if (jtoken is JArray &&
                            (jTokenClipBoard is JArray || jTokenClipBoard is JProperty))
                    {
                        // Arrays reject a pasted array and a pasted property.
                        e.CanExecute = false;
                    }
                    else
                    {
                        // The remaining case is an array receiving an object or a value, which
                        // this check allows because neither of those is a property.
                        e.CanExecute = jTokenClipBoard.Type != JTokenType.Property;
                    }
                }
            }
        }

        //Ok
        public static readonly DependencyProperty OkCommandProperty =
            DependencyProperty.Register("OkCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand OkCommand
        {
            get { return (RoutedUICommand)GetValue(OkCommandProperty); }
            set { SetValue(OkCommandProperty, value); }
        }

        /// <summary>
        /// Replaces the original token in the tree with the one EditedJToken builds from the user's
        /// input, then closes the edit panel. The old token object is detached from the tree at
        /// that point.
        /// </summary>
        private void Ok_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditedJToken != null)
            {
                EditedJToken.JToken.Replace(EditedJToken.CreateNewToken());
                EditValueVisibility = Visibility.Collapsed;
            }
        }

        private void Ok_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (EditedJToken != null && !IsReadOnly)
            {
                // OK stays disabled while the edited input is reported as not valid, so Replace
                // only runs on input that IsValid accepts.
                e.CanExecute = EditedJToken.IsValid();
            }
        }

        //Cancel
        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand CancelCommand
        {
            get { return (RoutedUICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        private void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            EditValueVisibility = Visibility.Collapsed;
        }

        private void Cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsReadOnly;
        }

        //NewPropertyCommand
        public static readonly DependencyProperty NewPropertyCommandProperty =
            DependencyProperty.Register("NewPropertyCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand NewPropertyCommand
        {
            get { return (RoutedUICommand)GetValue(NewPropertyCommandProperty); }
            set { SetValue(NewPropertyCommandProperty, value); }
        }

        /// <summary>
        /// Adds a property named NewProperty, or NewProperty_n when that name is taken, with an
        /// empty string value. It then opens that property in the editor at once.
        /// </summary>
        private void NewProperty_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            JObject targetjObject = null;
            JProperty jProperty = null;
            string newPropertyName = null;

            // The target may be an object itself, or a property whose value is an object. Any
            // other token type leaves targetjObject null, and nothing is added.
            if (jtoken.Type == JTokenType.Object)
            {
                targetjObject = jtoken as JObject;
            }
            else if (jtoken.Type == JTokenType.Property && ((JProperty)jtoken).Value.Type == JTokenType.Object)
            {
                targetjObject = ((JProperty)jtoken).Value as JObject;
            }

            if (targetjObject != null)
            {
                newPropertyName = GetNewPropertyName(targetjObject);
                jProperty = new JProperty(newPropertyName, "");
                targetjObject.Add(jProperty);
                EditToken(jProperty);
            }
        }

        private void NewProperty_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            if (!IsReadOnly)
            {
                e.CanExecute = (jtoken != null && (jtoken.Type == JTokenType.Object ||
                    (jtoken.Type == JTokenType.Property && ((JProperty)jtoken).Value.Type == JTokenType.Object)));
            }
        }

        /// <summary>
        /// Appends an increasing suffix until the name is unused. For example, with NewProperty and
        /// NewProperty_1 present, index goes 1 and then 2, and NewProperty_2 is returned. A null
        /// object returns NewProperty.
        /// </summary>
        private string GetNewPropertyName(JObject targetjObject)
        {
            var index = 0;
            string baseName = "NewProperty";
            string newName = baseName;

            if (targetjObject != null)
            {
                while (targetjObject[newName] != null)
                {
                    index++;
                    newName = string.Format("{0}_{1}", baseName, index);
                }
            }
            return newName;
        }

        //NewObjectCommand
        public static readonly DependencyProperty NewObjectCommandProperty =
            DependencyProperty.Register("NewObjectCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand NewObjectCommand
        {
            get { return (RoutedUICommand)GetValue(NewObjectCommandProperty); }
            set { SetValue(NewObjectCommandProperty, value); }
        }

        /// <summary>
        /// Appends an empty JObject to the target array. It does not open the editor and does not
        /// call RefreshTreeViewItem.
        /// </summary>
        private void NewObject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            JArray targetjArray = null;

            if (jtoken.Type == JTokenType.Array)
            {
                targetjArray = jtoken as JArray;
            }
            else if (jtoken.Type == JTokenType.Property && ((JProperty)jtoken).Value.Type == JTokenType.Array)
            {
                targetjArray = ((JProperty)jtoken).Value as JArray;
            }

            if (targetjArray != null)
            {
                targetjArray.Add(new JObject());
            }
        }

        private void NewObject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            if (!IsReadOnly)
            {
                e.CanExecute = (jtoken != null && (jtoken.Type == JTokenType.Array ||
                    (jtoken.Type == JTokenType.Property && ((JProperty)jtoken).Value.Type == JTokenType.Array)));
            }
        }

        //NewValueCommand
        public static readonly DependencyProperty NewValueCommandProperty =
            DependencyProperty.Register("NewValueCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand NewValueCommand
        {
            get { return (RoutedUICommand)GetValue(NewValueCommandProperty); }
            set { SetValue(NewValueCommandProperty, value); }
        }

        /// <summary>
        /// Appends an empty string value to the target array and opens it in the editor, so the
        /// user fills it in directly.
        /// </summary>
        private void NewValue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            JArray targetjArray = null;
            JValue newjValue = null;

            if (jtoken.Type == JTokenType.Array)
            {
                targetjArray = jtoken as JArray;
            }
            else if (jtoken.Type == JTokenType.Property && ((JProperty)jtoken).Value.Type == JTokenType.Array)
            {
                targetjArray = ((JProperty)jtoken).Value as JArray;
            }

            if (targetjArray != null)
            {
                newjValue = new JValue(String.Empty);
                targetjArray.Add(newjValue);
                EditToken(newjValue);
            }
        }

        private void NewValue_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var jtoken = e.Parameter as JToken;
            if (!IsReadOnly)
            {
                e.CanExecute = (jtoken != null && (jtoken.Type == JTokenType.Array ||
                    (jtoken.Type == JTokenType.Property && ((JProperty)jtoken).Value.Type == JTokenType.Array)));
            }
        }

        //NavigateToCommand
        public static readonly DependencyProperty NavigateToCommandProperty =
            DependencyProperty.Register("NavigateToCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand NavigateToCommand
        {
            get { return (RoutedUICommand)GetValue(NavigateToCommandProperty); }
            set { SetValue(NavigateToCommandProperty, value); }
        }

        /// <summary>
        /// Expands the tree along the path down to the parameter token, for example a search result
        /// chosen from FoundItems.
        /// </summary>
        private void NavigateTo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExpandTreeViewItem(RootTreeview, e.Parameter as JToken);
        }

        private void NavigateTo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var jToken = e.Parameter as JToken;
            e.CanExecute = jToken != null;
        }

        //SearchCommand
        public static readonly DependencyProperty SearchCommandProperty =
            DependencyProperty.Register("SearchCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand SearchCommand
        {
            get { return (RoutedUICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        /// <summary>
        /// Runs synchronously on the calling thread over the whole DataContext tree. The results
        /// panel is made visible before the search starts.
        /// </summary>
        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var foundItems = new List<JToken>();
            SearchResultsVisbility = Visibility.Visible;
            IsSearching = true;
            LoadAllFoundItems(DataContext as JToken, e.Parameter.ToString(), foundItems);
            FoundItems = foundItems;
            IsSearching = false;
        }

        private void Search_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(this.DataContext == null);
        }

        //ToggleSearchResultsCommand
        public static readonly DependencyProperty ToggleSearchResultsCommandProperty =
            DependencyProperty.Register("ToggleSearchResultsCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand ToggleSearchResultsCommand
        {
            get { return (RoutedUICommand)GetValue(ToggleSearchResultsCommandProperty); }
            set { SetValue(ToggleSearchResultsCommandProperty, value); }
        }

        /// <summary>
        /// Compares the parameter text with "visible" in lowercase. "Visible" or "VISIBLE" shows
        /// the results, and any other text, such as "Hidden", collapses them.
        /// </summary>
        private void ToggleSearchResults_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter.ToString().ToLower() == Visibility.Visible.ToString().ToLower())
            {
                SearchResultsVisbility = Visibility.Visible;
            }
            else
            {
                SearchResultsVisbility = Visibility.Collapsed;
            }
        }

        private void ToggleSearchResults_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        //ViewUpdateCommand
        public static readonly DependencyProperty ViewUpdateCommandProperty =
            DependencyProperty.Register("ViewUpdateCommand", typeof(RoutedUICommand),
            typeof(JsonEditorControl), new PropertyMetadata(null));

        public RoutedUICommand ViewUpdateCommand
        {
            get { return (RoutedUICommand)GetValue(ViewUpdateCommandProperty); }
            set { SetValue(ViewUpdateCommandProperty, value); }
        }

        private void ViewUpdate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the project's web page through the system shell, using the default handler for
            // the address.
            Process.Start(new ProcessStartInfo("http://jsoneditor.codeplex.com/"));
        }

        private void ViewUpdate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion
        #region Methods

        //
        //コンストラクタ
        //
        public JsonEditorControl()
        {
            // InitializeComponent runs first, so the named elements such as RootTreeview exist
            // before any command can run.
            InitializeComponent();

            // CommandBindinds
            this.EditPropertyCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.EditPropertyCommand, this.EditProperty_Executed, this.EditProperty_CanExecute));

            this.EditValueCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.EditValueCommand, this.EditValue_Executed, this.EditValue_CanExecute));

            this.RemoveCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.RemoveCommand, this.Remove_Executed, this.Remove_CanExecute));

            this.RemoveAllCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.RemoveAllCommand, this.RemoveAll_Executed, this.RemoveAll_CanExecute));

            this.CopyCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.CopyCommand, this.Copy_Executed, this.Copy_CanExecute));

            this.PasteCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.PasteCommand, this.Paste_Executed, this.Paste_CanExecute));

            this.OkCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.OkCommand, this.Ok_Executed, this.Ok_CanExecute));

            this.CancelCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.CancelCommand, this.Cancel_Executed, this.Cancel_CanExecute));

            this.NewPropertyCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.NewPropertyCommand, this.NewProperty_Executed, this.NewProperty_CanExecute));

            this.NewObjectCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.NewObjectCommand, this.NewObject_Executed, this.NewObject_CanExecute));

            this.NewValueCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.NewValueCommand, this.NewValue_Executed, this.NewValue_CanExecute));

            this.NavigateToCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.NavigateToCommand, this.NavigateTo_Executed, this.NavigateTo_CanExecute));

            this.SearchCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.SearchCommand, this.Search_Executed, this.Search_CanExecute));

            this.ToggleSearchResultsCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.ToggleSearchResultsCommand, this.ToggleSearchResults_Executed, this.ToggleSearchResults_CanExecute));

            this.ViewUpdateCommand = new RoutedUICommand();
            this.CommandBindings.Add(new CommandBinding(this.ViewUpdateCommand, this.ViewUpdate_Executed, this.ViewUpdate_CanExecute));

            // Starts an asynchronous web request from the constructor. Its result arrives later
            // through the completion handler.
            CheckUpdateAvailable();
        }

        //
        //クリア処理
        //
        public void Clear()
        {
        }

        //
        // バイト型配列をJToken型に変換
        //
        private JToken ToJToken(byte[] array)
        {
            // GetString throws on a null array. That exception is swallowed like any parse error,
            // and the method returns null.
            string json = null;
            JToken jtoken = null;

            try
            {
                json = System.Text.Encoding.UTF8.GetString(array);
                // DeserializeObject returns an object; only a JToken result is kept, and anything
                // else becomes null through the as-cast.
                jtoken = JsonConvert.DeserializeObject(json) as JToken;
            }
            catch (Exception)
            {
            }
            return jtoken;
        }

        //
        // JTokenをバイト型配列に変換
        //
        private byte[] ToByteArray(JToken jtoken)
        {
            // Null propagates, so Body and OriginalBody are null whenever there is no token tree.
            if (jtoken == null)
            {
                return null;
            }
            return System.Text.Encoding.UTF8.GetBytes(jtoken.ToString());
        }

        //
        // Bodyの更新を反映
        //
        public void UnsetDirtyFlag()
        {
            // Called by the Body setter. Callers can also call it after saving to mark the current
            // content as the new clean state.
            OriginalBody = ToByteArray(DataContext as JToken);
        }

        /// <summary>
        /// Looks up the drag parts by name and hooks the thumb. A missing part is left null and
        /// simply disables dragging.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            DragThumb = FindName("PART_DragThumb") as Thumb;
            if (DragThumb != null)
            {
                DragThumb.DragDelta += new DragDeltaEventHandler(DragThumb_DragDelta);
            }

            DragTranslateTransform = FindName("PART_DragTranslateTransform") as TranslateTransform;
        }

        /// <summary>
        /// Adds each drag delta to the transform, so the movement builds up. For example, deltas of
        /// (5, 0) and then (3, -2) give an offset of (8, -2).
        /// </summary>
        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (DragTranslateTransform != null)
            {
                DragTranslateTransform.X += e.HorizontalChange;
                DragTranslateTransform.Y += e.VerticalChange;
            }
        }

        /// <summary>
        /// Parses clipboard text into a token and returns null on missing text or any parse error.
        /// A line such as "name": 1 is treated as a single property.
        /// </summary>
        private JToken GetJTokenFromClipBoard()
        {
            JToken jtoken = null;
            bool isMakeObject = false;
            // Matches text that starts with a quoted name, a colon and whitespace. For example,
            // "a": 1 matches, while "a":1, with no space after the colon, does not.
            Regex propertyRegex = new Regex("^\".*\":\\s.*", RegexOptions.IgnoreCase);

            try
            {
                if (Clipboard.ContainsText())
                {
                    string jsonText = Clipboard.GetText().Trim();
                    if (propertyRegex.IsMatch(jsonText))
                    {
                        // Text that matches but is not already enclosed in braces is wrapped. For
                        // example, "a": 1 becomes {"a": 1} and is parsed as an object.
                        if (!jsonText.StartsWith("{") || !jsonText.EndsWith("}"))
                        {
                            jsonText = "{" + jsonText + "}";
                            isMakeObject = true;
                        }
                    }

                    jtoken = JToken.Parse(jsonText);
                    if (isMakeObject)
                    {
                        // Takes the object's first child, which is the JProperty, so the caller
                        // receives the property itself instead of a wrapping object.
                        jtoken = jtoken.First;
                    }
                }
            }
            catch (Exception)
            {
            }
            return jtoken;
        }

        /// <summary>
        /// The only way into the edit panel. It stores a new EditedJToken for the token and shows
        /// the panel, and a null token is ignored.
        /// </summary>
        private void EditToken(JToken jToken)
        {
            if (jToken != null)
            {
                EditedJToken = new EditedJToken(jToken);
                EditValueVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Walks the token's ancestors, finding each one's container and expanding, scrolling to
        /// and focusing it. The first ancestor is looked up among the root items and each later one
        /// inside the previous container, so the sequence must run from the root toward the item.
        /// </summary>
        private void ExpandTreeViewItem(TreeView container, JToken item)
        {
            TreeViewItem treeViewItem = null;
            IEnumerable<JToken> ancestors = null;

            if (container != null && item != null)
            {
                ancestors = item.GetJTokenAncestors();
                foreach (var ancestor in ancestors)
                {
                    if (treeViewItem == null)
                    {
                        treeViewItem = container.Items.Cast<TreeViewItem>().FirstOrDefault(i => i.DataContext == ancestor);
                    }
                    else
                    {
                        treeViewItem = treeViewItem.ItemContainerGenerator.ContainerFromItem(ancestor) as TreeViewItem;
                    }

                    // A container that does not exist yet stops the walk. When it is missing
                    // because the containers are still being generated, the handler set up below
                    // restarts the walk later.
                    if (treeViewItem == null)
                    {
                        break;
                    }

                    treeViewItem.IsExpanded = true;
                    treeViewItem.BringIntoView();
                    treeViewItem.Focus();

                    // Children are realized only after the item expands. Until then, the handler
                    // waits for ContainersGenerated, unsubscribes itself so it runs once, and
                    // restarts the whole walk from RootTreeview.
                    if (treeViewItem.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        EventHandler statusChangedHandler = null;
                        statusChangedHandler = (sender, e) =>
                            {
                                ItemContainerGenerator generator = sender as ItemContainerGenerator;
                                if (generator != null && generator.Status == GeneratorStatus.ContainersGenerated)
                                {
                                    generator.StatusChanged -= statusChangedHandler;
                                    ExpandTreeViewItem(RootTreeview, item);
                                }
                            };
                        treeViewItem.ItemContainerGenerator.StatusChanged += statusChangedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the subtree depth-first, appending matches to foundItems. Properties are
        /// matched by name and by primitive value, and array elements by their value. An empty
        /// search text or a null token adds nothing.
        /// </summary>
        private void LoadAllFoundItems(JToken jToken, string searchText, List<JToken> foundItems)
        {
            JContainer jContainer = jToken as JContainer;
            JProperty jProperty = jToken as JProperty;
            JValue jValue = jToken as JValue;

            if (jToken != null && !string.IsNullOrEmpty(searchText))
            {
                if (jProperty != null)
                {
                    if (jProperty.Name.LowerCaseContains(searchText))
                    {
                        foundItems.Add(jProperty);
                    }

                    if (jProperty.Value != null)
                    {
                        // A property is reported as the match for its primitive value, not the
                        // JValue inside it. A property whose name and value both match is appended
                        // twice.
                        if (jProperty.Value is JValue && jProperty.Value.ToString().LowerCaseContains(searchText))
                        {
                            foundItems.Add(jProperty);
                        }

                        if (jProperty.Value is JContainer)
                        {
                            LoadAllFoundItems(jProperty.Value, searchText, foundItems);
                        }
                    }
                }
                else if (jContainer != null)
                {
                    // Objects and arrays contribute nothing themselves and only pass the search on
                    // to each direct child.
                    var children = jContainer.Children();
                    foreach (var childjToken in children)
                    {
                        LoadAllFoundItems(childjToken, searchText, foundItems);
                    }
                }
                else if (jValue != null && jValue.Value != null)
                {
                    if (jValue.Value.ToString().LowerCaseContains(searchText))
                    {
                        foundItems.Add(jValue);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the token with a deep clone, so the tree is given a new object at that spot and
        /// rebuilds its item. It then expands the path to the clone, since the old token has been
        /// detached.
        /// </summary>
        private void RefreshTreeViewItem(JToken jToken)
        {
            var refreshedJToken = jToken.DeepClone();
            jToken.Replace(refreshedJToken);
            ExpandTreeViewItem(RootTreeview, refreshedJToken);
        }

        /// <summary>
        /// Downloads a feed asynchronously and looks for a title containing a version tag such as
        /// v1.5 or v1.5.2. Network and parse errors are swallowed, leaving IsUpdateAvailable
        /// unchanged.
        /// </summary>
        private void CheckUpdateAvailable()
        {
            WebClient client = null;
            DownloadStringCompletedEventHandler completeHandler = null;
            MatchCollection collection = null;
            string expression = @"v\d\.\d(\.\d)?";

            client = new WebClient();
            completeHandler = delegate(object sender, DownloadStringCompletedEventArgs e)
                {
                    XElement titleElement;
                    // The handler unsubscribes itself before doing any work, so it runs only once
                    // for this client.
                    client.DownloadStringCompleted -= completeHandler;
                    if (e.Error == null && !string.IsNullOrEmpty(e.Result))
                    {
                        try
                        {
                            // Takes the first title element whose text matches the version
                            // pattern, in document order. Invalid XML throws and is caught below.
                            titleElement = //Descendants<title>elements
                                XDocument.Parse(e.Result).Descendants("title")
                                //Where<Matching 'v1.5' text>
                                .Where(n => Regex.IsMatch(n.Value, expression))
                                //Get first element.
                                .FirstOrDefault();

                            if (titleElement != null && titleElement.Value != null)
                            {
                                collection = Regex.Matches(titleElement.Value, expression, RegexOptions.Singleline);
                                // At least one version match in that title sets IsUpdateAvailable
                                // to false.
                                if (collection.Count != 0)
                                {
                                    IsUpdateAvailable = false;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The client is disposed inside the completion handler, so it stays alive
                    // until the download has finished, whether or not it succeeded.
                    client.Dispose();
                };
            client.DownloadStringCompleted += completeHandler;
            client.DownloadStringAsync(new Uri(@"http://jsoneditor.codeplex.com/project/feeds/rss?ProjectRSSFeed=codeplex%3a%2f%2frelease%2fjsoneditor"));
        }

        #endregion
    }
}
