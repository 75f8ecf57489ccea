using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace GarraLia.Common.Behaviors {
	/// <summary>
	/// 	TextBox behavior class. This behavior fixes the SelectAll when a TextBox gets focus.
	/// </summary>
	public static class TextBoxBehavior {
		#region Enter Command

		[DllImport("user32.dll")]
		public static extern short GetKeyState(int keyCode);

		/// <summary>
		/// 	EnterCommand Attached Dependency Property
		/// </summary>
		public static readonly DependencyProperty EnterCommandProperty = DependencyProperty.RegisterAttached(
			"EnterCommand",
			typeof(ICommand),
			typeof(TextBoxBehavior),
			new UIPropertyMetadata(null, EnterCommandChanged));

		/// <summary>
		/// 	Gets the EnterCommand property.
		/// </summary>
		/// <param name = "d">DependencyObject to get the property from</param>
		/// <returns>The property value.</returns>
		[AttachedPropertyBrowsableForType(typeof(TextBox))]
		[AttachedPropertyBrowsableForType(typeof(PasswordBox))]
		public static ICommand GetEnterCommand(DependencyObject obj) {
			return (ICommand)obj.GetValue(EnterCommandProperty);
		}

		/// <summary>
		/// 	Sets the EnterCommand property.
		/// </summary>
		/// <param name = "d">DependencyObject to set the property on</param>
		/// <param name = "value">value of the property</param>
		public static void SetEnterCommand(DependencyObject obj, ICommand value) {
			obj.SetValue(EnterCommandProperty, value);
		}

		/// <summary>
		/// 	Handles changes to the EnterCommand property.
		/// </summary>
		/// <param name = "d">DependencyObject that fired the event.</param>
		/// <param name = "e">A DependencyPropertyChangedEventArgs that contains the event data.</param>
		private static void EnterCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			UIElement element = o as UIElement;
			// Only TextBox and PasswordBox are supported. On other elements the property is stored
			// but has no effect.
			if (element is not TextBox && element is not PasswordBox)
				return;
			ICommand oldCommand = (ICommand)e.OldValue;
			ICommand newCommand = (ICommand)e.NewValue;

			// Handlers are hooked only when the command changes between null and non-null.
			// Replacing one command with another keeps the single handler, which reads the current
			// command on each key press.
			if (oldCommand != null && newCommand == null) {
				element.KeyDown -= EnterCommandTextBoxKeyDown;
			} else if (newCommand != null && oldCommand == null) {
				element.KeyDown += EnterCommandTextBoxKeyDown;
			}
		}

		/// <summary>
		/// 	Handles the KeyDown event of the TextBox control.
		/// </summary>
		/// <param name = "sender">Source of the event.</param>
		/// <param name = "e">A KeyEventArgs that contains the event data.</param>
		private static void EnterCommandTextBoxKeyDown(object sender, KeyEventArgs e) {
			if (sender is not UIElement uiElement)
				return;

			// Only Enter runs the command; all other keys are left to the control.
			if (e.Key != Key.Return && e.Key != Key.Return)
				return;

			ICommand command = GetEnterCommand(uiElement);

			if (command is null)
				return;

			// A TextBox passes its Text and a PasswordBox its Password as a plain string.
			// CanExecute is asked with the same argument first.
			if (sender is TextBox textBox) {
				if (command.CanExecute(textBox.Text)) {
					command.Execute(textBox.Text);
				}
			} else if (sender is PasswordBox passwordBox && command.CanExecute(passwordBox.Password)) {
				command.Execute(passwordBox.Password);
			}
		}

		#endregion
		#region Matching Expression

		/// <summary>
		/// MatchingExpression Attached Dependency Property
		/// </summary>
		public static readonly DependencyProperty MatchingExpressionProperty = DependencyProperty.RegisterAttached(
			"MatchingExpression", typeof(string), typeof(TextBoxBehavior), new FrameworkPropertyMetadata(string.Empty, OnMatchingExpressionChanged));

		/// <summary>
		/// Gets the MatchingExpression property.  This dependency property
		/// indicates the matching expression for a text box.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> to get the property from.</param>
		/// <returns>The value of the MatchingExpression property.</returns>
		public static string GetMatchingExpression(DependencyObject d) {
			return (string)d.GetValue(MatchingExpressionProperty);
		}

		/// <summary>
		/// Sets the MatchingExpression property.  This dependency property
		/// indicates the matching expression for a text box.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> to set the property on.</param>
		/// <param name="value">value of the property</param>
		public static void SetMatchingExpression(DependencyObject d, string value) {
			d.SetValue(MatchingExpressionProperty, value);
		}

		/// <summary>
		/// Handles changes to the MatchingExpression property.
		/// </summary>
		/// <param name="sender"><see cref="DependencyObject"/> that fired the event.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.</param>
		private static void OnMatchingExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			// Wire and unwire event handler based on whether there is a regex value set for the text box.
			if (sender is not TextBox textBox)
				return;

			string oldRegex = (string)e.OldValue;
			string newRegex = (string)sender.GetValue(MatchingExpressionProperty);

			// Handlers change only when the expression switches between empty and non-empty.
			// Replacing one expression with another keeps them, and they read the current
			// expression each time.
			if (!string.IsNullOrEmpty(oldRegex) && string.IsNullOrEmpty(newRegex)) {
				textBox.PreviewTextInput -= MatchingExpressionPreviewTextInput;
				// A new delegate to the same static method compares equal, so this removes the one
				// added below.
				textBox.RemoveHandler(CommandManager.PreviewCanExecuteEvent, new RoutedEventHandler(CommandCanExecuted));
				textBox.RemoveHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(CommandExecuted));
			} else if (!string.IsNullOrEmpty(newRegex) && string.IsNullOrEmpty(oldRegex)) {
				textBox.PreviewTextInput += MatchingExpressionPreviewTextInput;

				// Disable paste
				textBox.AddHandler(CommandManager.PreviewCanExecuteEvent, new RoutedEventHandler(CommandCanExecuted));
				// Registered with handledEventsToo so this runs even after the TextBox has marked
				// the paste as handled.
				textBox.AddHandler(CommandManager.ExecutedEvent, new RoutedEventHandler(CommandExecuted), true);
			}
		}

		/// <summary>
		/// Handles the CanExecute event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		private static void CommandCanExecuted(object sender, RoutedEventArgs e) {
			// Answering CanExecute false in the preview phase and marking it handled keeps Paste
			// disabled for both Ctrl+V and the context menu.
			if (e is CanExecuteRoutedEventArgs args && args.Command == ApplicationCommands.Paste) {
				args.CanExecute = false;
				args.Handled = true;
			}
		}

		/// <summary>
		/// Handles the Executed routed event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		private static void CommandExecuted(object sender, RoutedEventArgs e) {
			if (e is ExecutedRoutedEventArgs args && args.Command == ApplicationCommands.Paste) {
				if (sender is TextBox textBox) {
					textBox.Text = Regex.Replace(textBox.Text, GetMatchingExpression(textBox), "", RegexOptions.Compiled);
				}
			}
		}

		/// <summary>
		/// Handles the PreviewTextInput event and validates the input according to the regex expression.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="TextCompositionEventArgs"/> that contains the event data.</param>
		private static void MatchingExpressionPreviewTextInput(object sender, TextCompositionEventArgs e) {
			if (sender is TextBox textBox)
				e.Handled = !Regex.IsMatch(textBox.Text + e.Text, GetMatchingExpression(textBox), RegexOptions.Compiled);
		}

		#endregion
		#region Maximum

		/// <summary>
		/// Maximum Attached Dependency Property
		/// </summary>
		public static readonly DependencyProperty MaximumProperty = DependencyProperty.RegisterAttached(
			"Maximum", typeof(object), typeof(TextBoxBehavior), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets the Maximum property.  This dependency property
		/// indicates the maximum value.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> to get the property from.</param>
		/// <returns>The value of the Maximum property.</returns>
		public static object GetMaximum(DependencyObject d) {
			return d.GetValue(MaximumProperty);
		}

		/// <summary>
		/// Sets the Maximum property.  This dependency property
		/// indicates the maximum value.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> to set the property on.</param>
		/// <param name="value">value of the property</param>
		public static void SetMaximum(DependencyObject d, object value) {
			d.SetValue(MaximumProperty, value);
		}

		#endregion
		#region Minimum

		/// <summary>
		/// Minimum Attached Dependency Property
		/// </summary>
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.RegisterAttached(
			"Minimum", typeof(object), typeof(TextBoxBehavior), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Gets the Minimum property.  This dependency property
		/// indicates the minimum value.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> to get the property from.</param>
		/// <returns>The value of the Minimum property.</returns>
		public static object GetMinimum(DependencyObject d) {
			return d.GetValue(MinimumProperty);
		}

		/// <summary>
		/// Sets the Minimum property.  This dependency property
		/// indicates the minimum value.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> to set the property on.</param>
		/// <param name="value">value of the property</param>
		public static void SetMinimum(DependencyObject d, object value) {
			d.SetValue(MinimumProperty, value);
		}

		#endregion
		#region Number Type

		/// <summary>
		/// The different types of allowed numbers.
		/// </summary>
		public enum NumberType {
			/// <summary>
			/// None turns all number filtering off and accepts any text.
			/// </summary>
			None,
			Byte, SByte,
			Int16, UInt16,
			Int32, UInt32,
			Int64, UInt64,
			Single,
			Double,
			Decimal
		}

		/// <summary>
		/// NumberType Attached Dependency Property
		/// </summary>
		public static readonly DependencyProperty NumberTypeProperty = DependencyProperty.RegisterAttached(
			"NumberType",
			typeof(NumberType),
			typeof(TextBoxBehavior),
			new UIPropertyMetadata(NumberType.None, NumberTypeChanged)
		);

		/// <summary>
		/// Gets the NumberType property.
		/// </summary>
		/// <param name="obj">DependencyObject to get the property from</param>
		/// <returns>The property value.</returns>
		[AttachedPropertyBrowsableForType(typeof(TextBox))]
		[AttachedPropertyBrowsableForType(typeof(PasswordBox))]
		public static NumberType GetNumberType(DependencyObject obj) {
			return (NumberType)obj.GetValue(NumberTypeProperty);
		}

		/// <summary>
		/// Sets the NumberType property.
		/// </summary>
		/// <param name="obj">DependencyObject to set the property on</param>
		/// <param name="value">value of the property</param>
		public static void SetNumberType(DependencyObject obj, NumberType value) {
			obj.SetValue(NumberTypeProperty, value);
		}

		/// <summary>
		/// Handles changes to the NumberType property.
		/// </summary>
		/// <param name="sender">DependencyObject that fired the event.</param>
		/// <param name="e">A DependencyPropertyChangedEventArgs that contains the event data.</param>
		private static void NumberTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			if (sender is not TextBox textBox)
				return;

			NumberType oldNumberType = (NumberType)e.OldValue;
			NumberType newNumberType = (NumberType)e.NewValue;

			// Filtering is switched on or off only when moving between None and a number type.
			// Switching from Int32 to Double keeps the handlers, which read the current type each
			// time.
			if (oldNumberType != NumberType.None && newNumberType == NumberType.None) {
				textBox.PreviewTextInput -= NumberTypeTextBoxPreviewTextInput;
				textBox.PreviewKeyDown -= NumberTypeTextBoxPreviewKeyDown;
				DataObject.RemovePastingHandler(textBox, CheckNumberPasteFormat);
			} else if (newNumberType != NumberType.None && oldNumberType == NumberType.None) {
				textBox.PreviewTextInput += NumberTypeTextBoxPreviewTextInput;
				textBox.PreviewKeyDown += NumberTypeTextBoxPreviewKeyDown;
				DataObject.AddPastingHandler(textBox, CheckNumberPasteFormat);
			}
		}

		/// <summary>
		/// Processes pasted data.  Only valid data is let through.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">A DataObjectPastingEventArgs that contains the event data.</param>
		private static void CheckNumberPasteFormat(object sender, DataObjectPastingEventArgs e) {
			// Non-text data gives null here. Empty or non-text pastes skip the number check.
			string pastedText = e.DataObject.GetData(DataFormats.Text) as string;
			if (!string.IsNullOrEmpty(pastedText) && sender is TextBox textBox) {
				string numberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
				if (GetLastPressedKey(textBox) == Key.Decimal) {
					pastedText = numberDecimalSeparator;
				}

				// The candidate is the box text with the selection replaced by the pasted text. An
				// invalid result cancels the whole paste rather than trimming it.
				string text = textBox.Text.Substring(0, textBox.SelectionStart) + pastedText + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
				bool isValid = IsValidNumber(text, GetNumberType(textBox), GetMinimum(textBox), GetMaximum(textBox));
				if (!isValid) {
					e.CancelCommand();
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// Handles the PreviewKeyDown event.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">A KeyEventArgs that contains the event data.</param>
		private static void NumberTypeTextBoxPreviewKeyDown(object sender, KeyEventArgs e) {
			if (sender is not TextBox textBox)
				return;

			// Stored per TextBox so the PreviewTextInput that follows this key can recognise the
			// keypad decimal key.
			SetLastPressedKey(textBox, e.Key);

			if (e.Key == Key.Up) {
				// The key is not marked handled, so the arrow still reaches the TextBox after the
				// value has been stepped.
				Add(textBox, 1);

				return;
			}

			if (e.Key == Key.Down) {
				Add(textBox, -1);

				return;
			}
		}

		/// <summary>
		/// Adds the specified value to the TextBox.Text.
		/// </summary>
		/// <param name="textBox">Source TextBox.</param>
		/// <param name="add">Value to add.</param>
		private static void Add(TextBox textBox, int add) {
			// Stepping parses the text as int only, so a value with a fraction or outside int's
			// range is not stepped. The result still goes through the type and limit check: "255"
			// plus 1 in a Byte box gives "256", which fails byte parsing and leaves the text
			// unchanged.
			if (int.TryParse(textBox.Text, out int value)) {
				string text = (value + add).ToString();
				if (IsValidNumber(text, GetNumberType(textBox), GetMinimum(textBox), GetMaximum(textBox))) {
					textBox.Text = text;
				}
			}
		}

		/// <summary>
		/// Handles the PreviewTextInput event.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">A TextCompositionEventArgs that contains the event data.</param>
		private static void NumberTypeTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e) {
			if (sender is not TextBox textBox)
				return;

			string text = e.Text;
			string numberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			// PreviewKeyDown runs before this event and has recorded the key. A numeric keypad
			// decimal key therefore inserts the current culture's separator, for example "," under
			// a culture that uses a comma, whatever text the key produced.
			if (GetLastPressedKey(textBox) == Key.Decimal) {
				text = numberDecimalSeparator;
			}

			// The candidate replaces the current selection. Text "1234" with SelectionStart 1 and
			// SelectionLength 2 plus input "9" gives "194".
			string newText = textBox.Text.Substring(0, textBox.SelectionStart) + text + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
			// The whole candidate text must parse and lie within the limits, so each step of
			// typing must itself be valid. With Minimum 10 on an empty Int32 box, the first digit
			// "1" is rejected, and a lone "-" never parses. Backspace and Delete are not text
			// input and are not checked here.
			if (IsValidNumber(newText, GetNumberType(textBox), GetMinimum(textBox), GetMaximum(textBox))) {
				// check if character is "ENTER"
				text = text.Replace("\r", "");

				// Accepted input is inserted over the selection by hand, and the caret is put
				// after it. e.Handled is always set below, so the TextBox never inserts the raw
				// text itself, and rejected input is simply dropped.
				int selectionStart = textBox.SelectionStart;
				textBox.SelectedText = text;
				textBox.SelectionStart = selectionStart + text.Length;
				textBox.SelectionLength = 0;
			}

			e.Handled = true;
		}

		/// <summary>
		/// Checks if the given text is a valid number.
		/// </summary>
		/// <param name="text">Input text.</param>
		/// <param name="numberType">Allowed number type (integer, floating point, etc...).</param>
		/// <param name="minimum">Minimum value allowed.</param>
		/// <param name="maximum">Maximum value allowed.</param>
		/// <returns><see langword="true"/> if the given text is a valid number.</returns>
		private static bool IsValidNumber(string text, NumberType numberType, object minimum, object maximum) {
			// TryParse uses the current culture with default styles. Integer types accept only a
			// sign and surrounding white space. Single, Double and Decimal also accept a decimal
			// point and group separators, so "1,000" is valid for Double under en-US but not for
			// Int32. None and any unlisted value accept every text.
			switch (numberType) {
				case NumberType.None:
					return true;
				case NumberType.Byte:
					return byte.TryParse(text, out byte byteResult) && CheckLimits(byteResult, minimum, maximum);
				case NumberType.SByte:
					return sbyte.TryParse(text, out sbyte sbyteResult) && CheckLimits(sbyteResult, minimum, maximum);
				case NumberType.Int16:
					return short.TryParse(text, out short int16Result) && CheckLimits(int16Result, minimum, maximum);
				case NumberType.UInt16:
					return ushort.TryParse(text, out ushort uint16Result) && CheckLimits(uint16Result, minimum, maximum);
				case NumberType.Int32:
					return int.TryParse(text, out int int32Result) && CheckLimits(int32Result, minimum, maximum);
				case NumberType.UInt32:
					return uint.TryParse(text, out uint uint32Result) && CheckLimits(uint32Result, minimum, maximum);
				case NumberType.Int64:
					return long.TryParse(text, out long int64Result) && CheckLimits(int64Result, minimum, maximum);
				case NumberType.UInt64:
					return ulong.TryParse(text, out ulong uint64Result) && CheckLimits(uint64Result, minimum, maximum);
				case NumberType.Single:
					return float.TryParse(text, out float singleResult) && CheckLimits(singleResult, minimum, maximum);
				case NumberType.Double:
					return double.TryParse(text, out double doubleResult) && CheckLimits(doubleResult, minimum, maximum);
				case NumberType.Decimal:
					return decimal.TryParse(text, out decimal decimalResult) && CheckLimits(decimalResult, minimum, maximum);
				default:
					return true;
			}
		}

		/// <summary>
		/// Checks if the number is within the minimum and maximum limits.
		/// </summary>
		/// <typeparam name="T">Variable number type.</typeparam>
		/// <param name="num">Number to validate.</param>
		/// <param name="minimum">Minimum value.</param>
		/// <param name="maximum">Maximum value.</param>
		/// <returns><see langword="true"/> if the number is within the specified limits.</returns>
		private static bool CheckLimits<T>(T num, object minimum, object maximum) where T : IComparable {
			// Both bounds are inclusive, and a null bound is open. Each bound is converted to the
			// parsed type with Convert.ChangeType, so it must fit that type. A Maximum of 300 on a
			// Byte box makes the conversion throw OverflowException. A string bound such as "10"
			// set from XAML is parsed with the current culture.
			return (minimum is null || num.CompareTo(Convert.ChangeType(minimum, typeof(T))) >= 0)
				&& (maximum is null || num.CompareTo(Convert.ChangeType(maximum, typeof(T))) <= 0);
		}

		/// <summary>
		/// LastPressedKey Attached Dependency Property
		/// </summary>
		private static readonly DependencyProperty _lastPressedKeyProperty = DependencyProperty.RegisterAttached(
			"LastPressedKey",
			typeof(Key),
			typeof(TextBoxBehavior),
			new UIPropertyMetadata(Key.None)
		);

		/// <summary>
		/// Gets the LastPressedKey property.
		/// </summary>
		/// <param name="obj">DependencyObject to get the property from</param>
		/// <returns>The property value.</returns>
		private static Key GetLastPressedKey(DependencyObject obj) {
			return (Key)obj.GetValue(_lastPressedKeyProperty);
		}

		/// <summary>
		/// Sets the LastPressedKey property.
		/// </summary>
		/// <param name="obj">DependencyObject to set the property on</param>
		/// <param name="value">value of the property</param>
		private static void SetLastPressedKey(DependencyObject obj, Key value) {
			obj.SetValue(_lastPressedKeyProperty, value);
		}

		#endregion
		#region Info Message

		/// <summary>
		/// 	InfoText Attached Dependency Property
		/// </summary>
		public static readonly DependencyProperty InfoTextProperty = DependencyProperty.RegisterAttached(
			"InfoText",
			typeof(string),
			typeof(TextBoxBehavior),
			new UIPropertyMetadata(null, new PropertyChangedCallback(InfoTextChanged))
		);

		/// <summary>
		/// 	Gets the InfoText property.
		/// </summary>
		/// <param name = "d">DependencyObject to get the property from</param>
		/// <returns>The property value.</returns>
		[AttachedPropertyBrowsableForType(typeof(TextBox))]
		[AttachedPropertyBrowsableForType(typeof(ComboBox))]
		[AttachedPropertyBrowsableForType(typeof(PasswordBox))]
		public static string GetInfoText(DependencyObject obj) {
			return (string)obj.GetValue(InfoTextProperty);
		}

		/// <summary>
		/// 	Sets the InfoText property.
		/// </summary>
		/// <param name = "d">DependencyObject to set the property on</param>
		/// <param name = "value">value of the property</param>
		public static void SetInfoText(DependencyObject obj, string value) {
			obj.SetValue(InfoTextProperty, value);
		}

		/// <summary>
		/// 	Handles changes to the InfoText property.
		/// </summary>
		/// <param name = "d">DependencyObject that fired the event.</param>
		/// <param name = "e">A DependencyPropertyChangedEventArgs that contains the event data.</param>
		private static void InfoTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			if (o as FrameworkElement is not { } element)
				return;

			TextBox textBox = o as TextBox;
			ComboBox comboBox = o as ComboBox;
			PasswordBox passwordBox = o as PasswordBox;
			if (textBox is null && passwordBox is null && comboBox is null) {
				return;
			}

			string oldText = (string)e.OldValue;
			string newText = (string)e.NewValue;
			// An element that is not yet visible gets no adorner now. The handler replays this
			// same change once the element becomes visible and then unsubscribes itself. Each
			// change made while hidden queues its own replay, and the replays run in subscription
			// order.
			if (!element.IsVisible) {
				// Declared as null first so the lambda can refer to itself when unsubscribing.
				DependencyPropertyChangedEventHandler visibilityHandler = null;
				visibilityHandler = (s, args) => {
					if (element.IsVisible) {
						InfoTextChanged(o, e);
						element.IsVisibleChanged -= visibilityHandler;
					}
				};

				element.IsVisibleChanged += visibilityHandler;

				return;
			}
			// Only a switch between empty and non-empty text adds or removes the adorner. Changing
			// one non-empty text to another keeps the adorner, and its TextBlock follows the new
			// text through its binding.
			if (!string.IsNullOrEmpty(oldText) && string.IsNullOrEmpty(newText)) {
				if (textBox is not null) {
					RemoveInfoTextAdorner(textBox);
				} else if (comboBox is not null) {
					RemoveInfoTextAdorner(comboBox);
				} else if (passwordBox is not null) {
					RemoveInfoTextAdorner(passwordBox);
				}
			} else if (!string.IsNullOrEmpty(newText) && string.IsNullOrEmpty(oldText)) {
				if (textBox is not null) {
					AddInfoTextAdorner(textBox);
				} else if (comboBox is not null) {
					AddInfoTextAdorner(comboBox);
				} else if (passwordBox is not null) {
					AddInfoTextAdorner(passwordBox);
				}
			}
		}

		private static void AddInfoTextAdorner(TextBox textBox) {
			// Declared before construction so the closures can capture it. updateVisibility is
			// first called only after the adorner has been assigned below.
			InfoTextAdorner adorner = default;

			Action updateVisibility = () => adorner.UpdateVisibility(string.IsNullOrEmpty(textBox.Text));

			var textChangedEventHandler = new TextChangedEventHandler((_, _) => {
				updateVisibility();
			});

			Action disposeAction = () => {
				textBox.TextChanged -= textChangedEventHandler;
			};

			adorner = new InfoTextAdorner(textBox, disposeAction);

			textBox.TextChanged += textChangedEventHandler;
			// Sets the initial state, so a box that already holds text starts with the placeholder
			// hidden.
			updateVisibility();

			AddAdorner(textBox, adorner);
		}

		private static void AddInfoTextAdorner(ComboBox comboBox) {
			InfoTextAdorner adorner = default;

			Action updateVisibility = () => adorner.UpdateVisibility(string.IsNullOrEmpty(comboBox.Text));

			var textChangedEventHandler = new EventHandler((_, _) => {
				updateVisibility();
			});

			// ComboBox has no TextChanged event, so changes to its Text property are observed
			// through the property descriptor. The matching RemoveValueChanged in the dispose
			// action detaches the handler again.
			DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(ComboBox.TextProperty, typeof(ComboBox));

			Action disposeAction = () => {
				descriptor.RemoveValueChanged(comboBox, textChangedEventHandler);
			};

			adorner = new InfoTextAdorner(comboBox, disposeAction);

			descriptor.AddValueChanged(comboBox, textChangedEventHandler);
			updateVisibility();

			AddAdorner(comboBox, adorner);
		}

		private static void AddInfoTextAdorner(PasswordBox passwordBox) {
			InfoTextAdorner adorner = default;

			Action updateVisibility = () => adorner.UpdateVisibility(passwordBox.SecurePassword.Length == 0);

			var passwordChangedEventHandler = new RoutedEventHandler((_, _) => {
				updateVisibility();
			});

			Action disposeAction = () => {
				passwordBox.PasswordChanged -= passwordChangedEventHandler;
			};

			adorner = new InfoTextAdorner(passwordBox, disposeAction);

			passwordBox.PasswordChanged += passwordChangedEventHandler;
			updateVisibility();

			AddAdorner(passwordBox, adorner);
		}

		private static void RemoveInfoTextAdorner(UIElement textBox) {
			// Only the first InfoTextAdorner is removed. Dispose then detaches its text and focus
			// handlers.
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(textBox);
			InfoTextAdorner adorner = layer.GetAdorners(textBox).OfType<InfoTextAdorner>().FirstOrDefault();

			if (adorner is not null) {
				layer.Remove(adorner);
				adorner.Dispose();
			}
		}

		/// <summary>
		/// GetAdornerLayer returns null when there is no adorner layer above the element, so the
		/// element must sit under one, as a Window's content does.
		/// </summary>
		private static void AddAdorner(UIElement adornedElement, Adorner adorner) {
			AdornerLayer.GetAdornerLayer(adornedElement).Add(adorner);
		}

		/// <summary>
		/// 	Private adorner class. This class renders the info text inside the TextBox/PasswordBox
		/// </summary>
		private class InfoTextAdorner : Adorner, IDisposable {
			private readonly Action _disposeAction;
			private readonly TextBlock _infoTextBlock;
			private readonly DoubleAnimation _showAnimation;
			private readonly DoubleAnimation _hideAnimation;
			private readonly DoubleAnimation _gotFocusAnimation;
			private readonly DoubleAnimation _lostFocusAnimation;
			/// <summary>
			/// Starts true; the UpdateVisibility call made right after construction sets the real
			/// state.
			/// </summary>
			private bool _isVisible = true;

			public InfoTextAdorner(UIElement adornedElement, Action disposeAction) : base(adornedElement) {
				_disposeAction = disposeAction;

				// The animations set only a To value, so each starts from the current opacity.
				// BeginAnimation replaces a fade still running: focus arriving at opacity 0.5
				// fades from 0.5 to 0.33.
				_showAnimation = new DoubleAnimation(0.67, new Duration(TimeSpan.FromSeconds(0.3)));
				_hideAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(0.3)));
				_gotFocusAnimation = new DoubleAnimation(0.33, new Duration(TimeSpan.FromSeconds(0.3)));
				_lostFocusAnimation = new DoubleAnimation(0.67, new Duration(TimeSpan.FromSeconds(0.3)));

				// Lets clicks on the placeholder reach the box underneath.
				_infoTextBlock = new TextBlock() {
					FontStyle = FontStyles.Normal,
					IsHitTestVisible = false,
					Margin = new Thickness(2, 0, 2, 0),
				};

				AdornedElement.GotFocus += AdornedElement_GotFocus;
				AdornedElement.LostFocus += AdornedElement_LostFocus;

				// These bindings copy the placeholder text and the box's font size, alignments and
				// padding, so the placeholder sits where typed text would appear.
				SetBinding(_infoTextBlock, TextBlock.TextProperty, adornedElement, InfoTextProperty);
				SetBinding(_infoTextBlock, TextBlock.FontSizeProperty, adornedElement, TextElement.FontSizeProperty);
				SetBinding(_infoTextBlock, TextBlock.TextAlignmentProperty, adornedElement, TextBlock.TextAlignmentProperty);
				SetBinding(_infoTextBlock, VerticalAlignmentProperty, adornedElement, Control.VerticalContentAlignmentProperty);
				SetBinding(_infoTextBlock, HorizontalAlignmentProperty, adornedElement, Control.HorizontalContentAlignmentProperty);
				SetBinding(_infoTextBlock, TextBlock.PaddingProperty, adornedElement, Control.PaddingProperty);

				// Together with the GetVisualChild and VisualChildrenCount overrides, this makes
				// the TextBlock the adorner's single rendered child.
				AddVisualChild(_infoTextBlock);
			}

			private void AdornedElement_LostFocus(object sender, RoutedEventArgs e) {
				if (_isVisible) {
					AnimateOpacity(_lostFocusAnimation);
				}
			}

			private void AdornedElement_GotFocus(object sender, RoutedEventArgs e) {
				if (_isVisible) {
					AnimateOpacity(_gotFocusAnimation);
				}
			}

			private static void SetBinding(DependencyObject targetObject, DependencyProperty targetProperty, DependencyObject sourceObject, DependencyProperty sourceProperty) {
				BindingOperations.SetBinding(targetObject, targetProperty, new Binding {
					Source = sourceObject,
					Path = new PropertyPath(sourceProperty)
				});
			}

			public void UpdateVisibility(bool visible) {
				_isVisible = visible;
				AnimateOpacity(visible ? _showAnimation : _hideAnimation);
			}

			private void AnimateOpacity(DoubleAnimation animation) {
				_infoTextBlock.BeginAnimation(OpacityProperty, animation);
			}

			public void Dispose() {
				_disposeAction?.Invoke();

				AdornedElement.GotFocus -= AdornedElement_GotFocus;
				AdornedElement.LostFocus -= AdornedElement_LostFocus;
			}

			/// <summary>
			/// Sizes the adorner to the adorned element's rendered size so it covers the box
			/// exactly.
			/// </summary>
			protected override Size MeasureOverride(Size constraint) {
				AdornedElement.Measure(constraint);

				return AdornedElement.RenderSize;
			}

			protected override Size ArrangeOverride(Size finalSize) {
				// The TextBlock fills the whole area, and its bound alignments and padding place
				// the text inside it.
				_infoTextBlock.Arrange(new Rect(finalSize));

				return finalSize;
			}

			protected override Visual GetVisualChild(int index) {
				if (index != 0)
					throw new ArgumentOutOfRangeException(nameof(index));

				return _infoTextBlock;
			}

			protected override int VisualChildrenCount {
				get { return 1; }
			}
		}

		#endregion

		#region Select all on focus

		/// <summary>
		/// SelectAllOnFocus Attached Dependency Property
		/// </summary>
		public static readonly DependencyProperty SelectAllOnFocusProperty = DependencyProperty.RegisterAttached(
			"SelectAllOnFocus", typeof(bool), typeof(TextBoxBehavior), new UIPropertyMetadata(false, SelectAllOnFocusChanged));

		/// <summary>
		/// Gets the SelectAllOnFocus property.
		/// This dependency property indicates whether to select
		/// the entire text when the control gets the focus.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> to get the property from.</param>
		/// <returns>The value of the SelectAllOnFocus property.</returns>
		[AttachedPropertyBrowsableForType(typeof(TextBox))]
		[AttachedPropertyBrowsableForType(typeof(PasswordBox))]
		public static bool GetSelectAllOnFocus(DependencyObject obj) {
			return (bool)obj.GetValue(SelectAllOnFocusProperty);
		}

		/// <summary>
		/// Sets the SelectAllOnFocus property.
		/// This dependency property indicates whether to select
		/// the entire text when the control gets the focus.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> to set the property on.</param>
		/// <param name="value">value of the property</param>
		public static void SetSelectAllOnFocus(DependencyObject obj, bool value) {
			obj.SetValue(SelectAllOnFocusProperty, value);
		}

		/// <summary>
		/// Handles changes to the SelectAllOnFocus property.
		/// </summary>
		/// <param name="d"><see cref="DependencyObject"/> that fired the event.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> that contains the event data.</param>
		private static void SelectAllOnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			if (d as UIElement is not { } uiElement)
				return;

			if (uiElement is not TextBox && uiElement is not PasswordBox)
				return;

			var oldValue = (bool)e.OldValue;
			var newValue = (bool)e.NewValue;

			// Handlers change only on a real false-to-true or true-to-false switch, so the focus
			// handler is never attached twice.
			if (!oldValue && newValue) {
				uiElement.GotKeyboardFocus += SelectAllOnFocusTextBoxGotKeyboardFocus;
			} else if (oldValue && !newValue) {
				uiElement.GotKeyboardFocus -= SelectAllOnFocusTextBoxGotKeyboardFocus;
			}
		}

		/// <summary>
		/// Handles the GotKeyboardFocus event of the TextBox control.
		/// </summary>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">A KeyboardFocusChangedEventArgs that contains the event data.</param>
		private static void SelectAllOnFocusTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			if (sender is TextBox txt) {
				txt.SelectAll();
			} else if (sender is PasswordBox pwd) {
				pwd.SelectAll();
			}
		}

		#endregion

		#region Caps Lock Warning

		public static readonly DependencyProperty ShowCapsLockWarningProperty = DependencyProperty.RegisterAttached(
			"ShowCapsLockWarning", typeof(bool), typeof(TextBoxBehavior), new UIPropertyMetadata(false, ShowCapsLockWarningChanged));

		[AttachedPropertyBrowsableForType(typeof(TextBox))]
		[AttachedPropertyBrowsableForType(typeof(PasswordBox))]
		public static bool GetShowCapsLockWarning(DependencyObject obj) {
			return (bool)obj.GetValue(ShowCapsLockWarningProperty);
		}

		public static void SetShowCapsLockWarning(DependencyObject obj, bool value) {
			obj.SetValue(ShowCapsLockWarningProperty, value);
		}

		public static readonly DependencyProperty CapsLockPopupContainerStyleProperty = DependencyProperty.RegisterAttached(
			"CapsLockPopupContainerStyle", typeof(Style), typeof(TextBoxBehavior), new UIPropertyMetadata(null));

		public static Style GetCapsLockPopupContainerStyle(DependencyObject obj) {
			return (Style)obj.GetValue(CapsLockPopupContainerStyleProperty);
		}

		public static void SetCapsLockPopupContainerStyle(DependencyObject obj, Style value) {
			obj.SetValue(CapsLockPopupContainerStyleProperty, value);
		}

		private static readonly DependencyPropertyKey CapsLockPopupPropertyKey = DependencyProperty.RegisterAttachedReadOnly("CapsLockPopup", typeof(Popup), typeof(TextBoxBehavior), new UIPropertyMetadata(null));

		private static Popup GetCapsLockPopup(DependencyObject obj) {
			return (Popup)obj.GetValue(CapsLockPopupPropertyKey.DependencyProperty);
		}

		private static void SetCapsLockPopup(DependencyObject obj, Popup value) {
			obj.SetValue(CapsLockPopupPropertyKey, value);
		}

		private static void ShowCapsLockWarningChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			TextBox textBox = o as TextBox;
			PasswordBox passwordBox = o as PasswordBox;
			if (textBox is null && passwordBox is null)
				return;

			// Cast so both operands of ?? share a type; element is the one control that is not
			// null.
			var element = (FrameworkElement)textBox ?? passwordBox;
			bool oldValue = (bool)e.OldValue;
			bool newValue = (bool)e.NewValue;

			if (oldValue && !newValue) {
				element.GotKeyboardFocus -= element_GotKeyboardFocus;
				element.LostKeyboardFocus -= element_LostKeyboardFocus;
				element.KeyDown -= element_KeyDown;
			} else if (newValue && !oldValue) {
				element.GotKeyboardFocus += element_GotKeyboardFocus;
				element.LostKeyboardFocus += element_LostKeyboardFocus;
				element.KeyDown += element_KeyDown;
			}
		}

		private static void element_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.CapsLock) {
				// Senders are always TextBox or PasswordBox, the only types these handlers are
				// attached to.
				ShowOrHidePopup((UIElement)sender);
			}
		}

		private static void element_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			ShowOrHidePopup((UIElement)sender);
		}

		private static void element_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			ShowOrHidePopup((UIElement)sender);
		}

		private static Popup GetCapsLockPopup(UIElement element, bool create) {
			Popup popup = GetCapsLockPopup(element);
			// Created once per element and reused afterwards. The container style is read only
			// here, so a later change of CapsLockPopupContainerStyle does not reach an existing
			// popup.
			if (popup is null && create) {
				popup = new Popup();
				var container = new ContentControl();
				Style style = GetCapsLockPopupContainerStyle(element);
				if (style is not null) {
					container.Style = style;
				}

				popup.AllowsTransparency = true;
				popup.Child = container;
				// Keeps the popup from closing on outside clicks, so opening and closing are left
				// to ShowOrHidePopup.
				popup.StaysOpen = true;
				popup.PlacementTarget = element;
				SetCapsLockPopup(element, popup);
			}

			return popup;
		}

		private static void ShowOrHidePopup(UIElement element) {
			// A popup is created only when it is about to be shown. Otherwise an existing popup is
			// closed, and none is created just to stay closed.
			bool create = IsCapsLockActive() && element.IsKeyboardFocusWithin;
			Popup popup = GetCapsLockPopup(element, create);
			if (popup != null) {
				if (IsCapsLockActive() && element.IsKeyboardFocusWithin) {
					popup.IsOpen = true;
				} else {
					popup.IsOpen = false;
				}
			}
		}

		private static bool IsCapsLockActive() {
			// 0x14 is the Windows virtual-key code for Caps Lock. The low-order bit of GetKeyState
			// is the toggle state, 1 while Caps Lock is on.
			return (GetKeyState(0x14) & 1) == 1;
		}
		#endregion
	}
}
