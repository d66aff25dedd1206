using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using Comrade.Properties;
using BelbeTia.Core.Configuration;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Chat input box that keeps plain text only. It has an optional length cap and raises
	/// SendMessage on the configured send key.
	/// </summary>
	class InputTextBox : RichTextBox
	{
		#region Formatting commands

		/// <summary>
		/// Bound at class level and swallowed so that keyboard shortcuts cannot apply rich
		/// formatting to the message.
		/// </summary>
		private static readonly RoutedUICommand[] _formattingCommands =
			{
				EditingCommands.ToggleBold, 
				EditingCommands.ToggleItalic, 
				EditingCommands.ToggleUnderline, 
				EditingCommands.ToggleSubscript, 
				EditingCommands.ToggleSuperscript,
				EditingCommands.IncreaseFontSize, 
				EditingCommands.DecreaseFontSize, 
				EditingCommands.ToggleBullets, 
				EditingCommands.ToggleNumbering				
			};

		#endregion

		/// <summary>
		/// 0 means no limit.
		/// </summary>
		public static DependencyProperty MaxLengthProperty;

		#region Routed events

		/// <summary>
		/// For external message send controller
		/// </summary>
		public event RoutedEventHandler SendMessage
		{
			add { AddHandler(SendMessageEvent, value); }
			remove { RemoveHandler(SendMessageEvent, value); }
		}

		public static readonly RoutedEvent SendMessageEvent;

		/// <summary>
		/// Bubbles up from the box so that an outer controller can send the message.
		/// </summary>
		protected virtual void OnSendMessage()
		{
			RoutedEventArgs args = new RoutedEventArgs(SendMessageEvent);
			RaiseEvent(args);
		}

		#endregion

		#region String constants

		static private string InputTextStyleKey = "InputTextStyle";

		#endregion

		private MessageKeys _sendMessageKey = MessageKeys.Enter;

		private ProfileOptions _profileOptions = null;

		static InputTextBox()
		{
			// Register the property for MaxLength.
			MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(InputTextBox), new PropertyMetadata(0, new PropertyChangedCallback(MaxLengthChanged)));

			SendMessageEvent = EventManager.RegisterRoutedEvent("SendMessage", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InputTextBox));

			RegisterCommandHandlers();
		}

		#region Command overrides

		private static void RegisterCommandHandlers()
		{
			foreach (var command in _formattingCommands)
			{
				CommandManager.RegisterClassCommandBinding(typeof(InputTextBox), new CommandBinding(command,
					new ExecutedRoutedEventHandler(OnFormattingCommand), new CanExecuteRoutedEventHandler(OnCanExecuteFormattingCommand)));
			}
			CommandManager.RegisterClassCommandBinding(typeof(InputTextBox), new CommandBinding(ApplicationCommands.Copy,
				new ExecutedRoutedEventHandler(OnCopy), new CanExecuteRoutedEventHandler(OnCanExecuteCopy)));
			CommandManager.RegisterClassCommandBinding(typeof(InputTextBox), new CommandBinding(ApplicationCommands.Paste,
				new ExecutedRoutedEventHandler(OnPaste), new CanExecuteRoutedEventHandler(OnCanExecutePaste)));
			CommandManager.RegisterClassCommandBinding(typeof(InputTextBox), new CommandBinding(ApplicationCommands.Cut,
				new ExecutedRoutedEventHandler(OnCut), new CanExecuteRoutedEventHandler(OnCanExecuteCut)));
		}

		/// <summary>
		/// Marks the command handled without acting. Together with CanExecute returning true, the
		/// gesture is consumed and formatting never reaches the document.
		/// </summary>
		private static void OnFormattingCommand(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Only the plain selection text is copied, so no formatting goes to the clipboard.
		/// </summary>
		private static void OnCopy(object sender, ExecutedRoutedEventArgs e)
		{
			var chatBox = (InputTextBox)sender;
			string str = chatBox.Selection.Text;

			BelbeTia.Controls.WPF.Clipboard.SetText(str);
			e.Handled = true;
		}

		private static void OnCut(object sender, ExecutedRoutedEventArgs e)
		{
			var chatBox = (InputTextBox)sender;
			string str = chatBox.Selection.Text;
			// The selection is emptied before the clipboard is written.
			chatBox.Selection.Text = String.Empty;

			BelbeTia.Controls.WPF.Clipboard.SetText(str);
			e.Handled = true;
		}

		/// <summary>
		/// Only text is pasted, and other clipboard formats are ignored. It is marked handled
		/// either way, so the base rich paste never runs.
		/// </summary>
		private static void OnPaste(object sender, ExecutedRoutedEventArgs e)
		{
			var chatBox = (InputTextBox)sender;

			if (System.Windows.Clipboard.ContainsText())
				chatBox.InsertText(System.Windows.Clipboard.GetText());

			e.Handled = true;
		}

		private static void OnCanExecuteFormattingCommand(object target, CanExecuteRoutedEventArgs args)
		{
			args.CanExecute = true;
		}

		private static void OnCanExecuteCopy(object target, CanExecuteRoutedEventArgs args)
		{
			var chatBox = (InputTextBox)target;
			args.CanExecute = chatBox.IsEnabled && !chatBox.Selection.IsEmpty;
		}

		private static void OnCanExecuteCut(object target, CanExecuteRoutedEventArgs args)
		{
			var chatBox = (InputTextBox)target;
			args.CanExecute = chatBox.IsEnabled && !chatBox.IsReadOnly && !chatBox.Selection.IsEmpty;
		}

		private static void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args)
		{
			var chatBox = (InputTextBox)target;
			args.CanExecute = chatBox.IsEnabled && !chatBox.IsReadOnly && System.Windows.Clipboard.ContainsText();
		}

		#endregion

		private static void MaxLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			InputTextBox sender = (InputTextBox)d;

			sender.OnMaxLengthChanged((int)e.OldValue, (int)e.NewValue);
		}

		public int MaxLength
		{
			get { return (int)GetValue(MaxLengthProperty); }
			set { SetValue(MaxLengthProperty, value); }
		}


		public InputTextBox()
		{
			// Skipped in the designer. At runtime a box cannot exist without profile options.
			if (((bool)GetValue(DesignerProperties.IsInDesignModeProperty)) == false)
			{
				_profileOptions = ApplicationState.Instance.ProfileOptions;
				if (_profileOptions == null)
					throw new ArgumentNullException("_profileOptions");
			}

			SetupDocument();

			Loaded += new RoutedEventHandler(InputTextBox_Loaded);
			Unloaded += new RoutedEventHandler(InputTextBox_Unloaded);
		}

		private void InputTextBox_Loaded(object sender, RoutedEventArgs e)
		{
			if (((bool)GetValue(DesignerProperties.IsInDesignModeProperty)))
				return;

			// A resource reference lets the style come from Document.Resources when custom chat
			// styles are set, or from the resources up the tree when skin styles are used.
			Document.SetResourceReference(FrameworkElement.StyleProperty, InputTextStyleKey);

			// Subscribe on load and unsubscribe on unload, so the shared options object does not
			// keep an unloaded box alive.
			HookEvents(true);
			SetInputBoxStyle();
			UpdateMessageKeys();
		}

		void InputTextBox_Unloaded(object sender, RoutedEventArgs e)
		{
			if (((bool)GetValue(DesignerProperties.IsInDesignModeProperty)))
				return;

			HookEvents(false);
		}

		#region Events hooking

		private void HookEvents(bool enable)
		{
			if (enable)
			{
				_profileOptions.PropertyChanged += ProfileOptionsPropertyChanged;
			}
			else
			{
				_profileOptions.PropertyChanged -= ProfileOptionsPropertyChanged;
			}
		}

		#endregion

		#region Event handlers
		void ProfileOptionsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// An empty or null property name means every property changed, so both the style and
			// the send key are refreshed.
			if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ChatStyles" || e.PropertyName == "ChatUseSkinStyles")
				SetInputBoxStyle();
			if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "SendMessageKey")
				UpdateMessageKeys();
		}

		private void UpdateMessageKeys()
		{
			if (_profileOptions == null)
				return;
			else
				_sendMessageKey = _profileOptions.SendMessageKey;
		}

		#endregion

		#region Setup

		/// <summary>
		/// Changes settings when the chatstyles theme changes
		/// </summary>
		protected void SetInputBoxStyle()
		{
			// The previous custom style and backgrounds are cleared first, so switching to skin
			// styles falls back to inherited values.
			Document.Resources.Remove(InputTextStyleKey);
			Document.ClearValue(TextBox.BackgroundProperty);
			ClearValue(TextBox.BackgroundProperty);

			if (!_profileOptions.ChatUseSkinStyles)
			{
				RichStyle rs = _profileOptions.ChatStyles.InputText;
				rs.BackColor = _profileOptions.ChatStyles.InputBackColor;
				Style inputStyle = ComradeFlowDocHelper.CreateStyle(rs);
				Document.Resources.Add(InputTextStyleKey, inputStyle);

				Brush background = new SolidColorBrush(ComradeFlowDocHelper.ConvertColor(rs.BackColor));
				Document.SetValue(TextBox.BackgroundProperty, background);
				// The background is set on both the document and the box, so the padding around
				// the document matches.
				SetValue(TextBox.BackgroundProperty, background);
			}
		}

		/// <summary>
		/// Sets up the default configuration for the thread's document
		/// </summary>
		protected void SetupDocument()
		{
			Document.TextAlignment = TextAlignment.Left;
			Document.IsHyphenationEnabled = false;
			Document.IsOptimalParagraphEnabled = false;

			//We want to upgrade our typography
			Document.Typography.Kerning = true; //This is ideal, it allows the font to say what spacing should be between letters
			Document.Typography.Variants = FontVariants.Normal;

			Document.LineStackingStrategy = LineStackingStrategy.MaxHeight; //This allows the doc to figure out how to style the height between lines, it has a performance bonus over uniline height

			Document.PagePadding = new Thickness(5);

			Style ParaStyle = new Style(typeof(Paragraph));
			// Zero margins remove the default gap between paragraphs.
			ParaStyle.Setters.Add(new Setter(Block.MarginProperty, new Thickness(0)));
			Document.Resources.Add(typeof(Paragraph), ParaStyle);
		}

		#endregion

		#region Operations
		/// <summary>
		/// Gets the text currently in the ChatBox. Does not currently support any formatting.
		/// </summary>
		/// <returns>string</returns>
		public string GetText()
		{
			TextRange range = new TextRange(Document.ContentStart, Document.ContentEnd);
			// Trailing whitespace and line breaks are trimmed; leading ones are kept.
			return range.Text.TrimEnd();
		}

		/// <summary>
		/// Insert text in current cursor position. Moves the cursor to the end of inserted text.
		/// </summary>
		/// <param name="text">Text to paste</param>
		protected void InsertText(string text)
		{
			Selection.Text = text;
			Selection.Select(Selection.End, Selection.End);
		}

		/// <summary>
		/// Clears the text in the box
		/// </summary>
		public void Clear()
		{
			Selection.Select(Document.ContentStart, Document.ContentEnd);
			Selection.Text = String.Empty;
		}

		#endregion

		#region Overrides

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// The send key is tested first. When it matches, the Ctrl+Enter newline below is
			// skipped.
			if (TestSendMessageKey(e, _sendMessageKey))
			{
				OnSendMessage();
				e.Handled = true;
			}

			if (!e.Handled && IsCtrlEnterDown(e))
			{				
				InsertText(Environment.NewLine);
			}

			base.OnPreviewKeyDown(e);
		}

		#region Keys handlers

		protected static bool TestSendMessageKey(KeyEventArgs args, MessageKeys messageKey)
		{
			// Only Return key presses count.
			if (args.Key != Key.Return || args.IsDown != true)
				return false;


			KeyboardDevice device = args.KeyboardDevice;

			if (messageKey == MessageKeys.Enter &&
				device.Modifiers == ModifierKeys.None)
				return true;

			// XOR requires exactly this modifier. For example, Control|Shift ^ Control = Shift ≠
			// 0, so Ctrl+Shift+Enter matches neither CtrlEnter nor ShiftEnter.
			if (messageKey == MessageKeys.CtrlEnter &&
				(device.Modifiers ^ ModifierKeys.Control) == 0)
				return true;

			if (messageKey == MessageKeys.ShiftEnter &&
				(device.Modifiers ^ ModifierKeys.Shift) == 0)
				return true;

			return false;
		}

		protected static bool IsCtrlEnterDown(KeyEventArgs args)
		{
			return (args.Key == Key.Return &&
				args.IsDown == true &&
				(args.KeyboardDevice.Modifiers ^ ModifierKeys.Control) == 0);
		}

		#endregion

		/// <summary>
		/// The real get-size of the document (less the BR's caused by document creation)
		/// </summary>
		public int TextLength
		{
			get
			{
				// Offsets count element start and end tags as symbols, not just characters. Four
				// structural symbols are taken off and the result is clamped at 0, so 9 symbols
				// give 5. Extra paragraphs or formatted runs still add their tags to the count.
				return Math.Max(0, Document.ContentStart.GetOffsetToPosition(Document.ContentEnd) - 4);  //Get the actual length (removes </b><b> etc)
			}
		}

		#region Message length enforcers

		/// <summary>
		/// Occurs when the document changes. If the document is over the size we want it to be, trim it
		/// </summary>
		/// <param name="e"></param>
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			int maxLength = MaxLength;
			int textLength = TextLength;
			// The excess is cut just before the caret, which removes the most recently typed or
			// pasted text.
			if (maxLength != 0 && textLength > maxLength) // Too long!
				DeleteTextBeforePointer(CaretPosition, textLength - maxLength); // Delete the extra text to make the document less than max_length
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Occurs when the max length changes. Enforce the new max length if the document size is larger than the max length
		/// </summary>
		/// <param name="oldLength"></param>
		/// <param name="newLength"></param>
		protected virtual void OnMaxLengthChanged(int oldLength, int newLength)
		{
			int textLength = TextLength;

			// Nothing happens when the limit is removed or the text already fits.
			if (newLength == 0 || textLength <= newLength)
				return;

			/* Moves caret to the end of the text */
			CaretPosition = Document.ContentEnd;

			DeleteTextBeforePointer(CaretPosition, textLength - newLength);
		}

		/// <summary>
		/// Deletes text 
		/// </summary>
		/// <param name="pt"></param>
		/// <param name="amount"></param>
		protected void DeleteTextBeforePointer(TextPointer pt, int amount)
		{
			// The selection can come out shorter than the requested span. If it covers fewer than
			// amount symbols, the request grows by one and is retried.
			int selectionLength = amount;        // The amount of text to try to delete (if this is too high, we need to backtrack)
			bool reachedStart = false;              // Set once the selection has reached the start of the document
			bool cont;


			do
			{
				// Select the extra text, ready to remove it
				TextPointer start = pt.GetPositionAtOffset(-1 * selectionLength);
				// A null position means the offset went past the document start. Select from
				// ContentStart and stop retrying.
				if (start == null)
				{
					start = Document.ContentStart;
					reachedStart = true;
				}
				Selection.Select(start, pt);
				selectionLength += 1;

				/* As long as we havent reached the start of the document
				 * and the amount selected isnt enough to delete, we continue
				 */
				cont =
					(!reachedStart) && (Selection.Start.GetOffsetToPosition(Selection.End) < amount);
			} while (cont);

			// A single delete happens only after the loop settles.
			Selection.Text = String.Empty;   // Delete the remaining text
		}

		#endregion

		#endregion


	}
}
