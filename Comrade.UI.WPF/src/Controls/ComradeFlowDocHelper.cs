/*
 * Renders a chat session's messages into a WPF FlowDocument shown through a viewer wrapper, which
 * adapts a FlowDocumentScrollViewer or a RichTextBox to one interface. The helper listens through
 * weak event managers to the session's message collection and to the profile options. Added
 * messages are appended in place, while other collection changes and changes to cached display
 * options rebuild the whole document. Style changes only replace the document's resources. Each
 * message is added as inlines to the document's first paragraph, with its text split around URL
 * matches into hyperlinks, and every inline is styled by a resource key chosen from its sender and
 * part.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.Specialized;
using System.ComponentModel;

using BelbeTia.Presence;
using BelbeTia.GOA;

using Comrade;

using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Hyperlink = System.Windows.Documents.Hyperlink;
using Paragraph = System.Windows.Documents.Paragraph;
using Point = System.Windows.Point;

using DrawingColor = System.Drawing.Color;
using DrawingFont = System.Drawing.Font;

namespace Comrade.UI.WPF.Controls
{
	// WPF doc "wrappers" that expose the same members for viewers
	// that share no common base with them.
    
	public class ComradeFlowScrollViewWrapper : IComradeFlowDocWrapper
	{
		private FlowDocumentScrollViewer _viewer;

		public ComradeFlowScrollViewWrapper(FlowDocumentScrollViewer viewer)
		{
			if (viewer == null)
				throw new ArgumentNullException("viewer");
			
			_viewer = viewer;
		}

		public FlowDocument Document
		{
			get
			{
				return _viewer.Document;
			}
			set
			{
				_viewer.Document = value;
			}
		}

		public bool IsScrolledToBottom
		{
			get
			{
				// can't get the ScrollViewer directly, or at least not with APIs
				ScrollViewer scrollViewer = (ScrollViewer)_viewer.Template.FindName("PART_ContentHost", _viewer);
				if (scrollViewer == null)
					return false;

				// and we've got to do the same to get a scrollbar!
				System.Windows.Controls.Primitives.ScrollBar bar = (System.Windows.Controls.Primitives.ScrollBar)scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer);
				if (bar == null)
					return false;

				// Bottom means the vertical bar's value equals its maximum exactly.
				return (bar.Value == bar.Maximum);
			}
		}

		public void ScrollToBottom()
		{
			ScrollViewer scrollViewer = (ScrollViewer)_viewer.Template.FindName("PART_ContentHost", _viewer);
			// Nothing happens when the template part isn't found.
			if (scrollViewer != null)
				scrollViewer.ScrollToBottom();
		}
	}

	public class ComradeFlowRichTextBoxWrapper : IComradeFlowDocWrapper
	{
		private RichTextBox _viewer;

		public ComradeFlowRichTextBoxWrapper(RichTextBox viewer)
		{
			if (viewer == null)
				throw new ArgumentNullException("viewer");

			_viewer = viewer;
		}

		public FlowDocument Document
		{
			get
			{
				return _viewer.Document;
			}
			set
			{
				_viewer.Document = value;
			}
		}

		public bool IsScrolledToBottom
		{
			get 
			{
				// The view is at the bottom when the visible range reaches the end of the content,
				// e.g. offset 300 + viewport 200 >= extent 500. Content shorter than the viewport
				// also counts as the bottom.
				return _viewer.VerticalOffset + _viewer.ViewportHeight >= _viewer.ExtentHeight;
			}
		}

		public void ScrollToBottom()
		{
			_viewer.ScrollToEnd();
		}
	}

	// helper class to allow sharing between IComradeFlowDocWrapper implementors
	// that wish to have chat parsing/formatting.
	public class ComradeFlowDocHelper
		: IWeakEventListener
	{
		/// <summary>
		/// Raised at the start of every Reparse, before the new document is built, while the viewer
		/// still shows the old one.
		/// </summary>
		public event EventHandler Reparsing;

		protected void OnReparsing()
		{
			if (Reparsing != null)
				Reparsing(this, EventArgs.Empty);
		}

		private IChatSession _chatSession;
		private IComradeFlowDocWrapper _viewer;

		private ProfileOptions _profileOptions;

		// optimize so we don't have to constantly dig the settings
		private bool _showTimes;
		private bool _showNames;
		private bool _oneLine;
		private bool _showHistory;
		private bool _useCustomColors;

		/// <summary>
		/// The display options are cached and the events subscribed before the first Reparse, so
		/// the viewer already holds a document when the constructor returns.
		/// </summary>
		public ComradeFlowDocHelper(IChatSession chatSession, IComradeFlowDocWrapper viewer)
		{
			if (chatSession == null)
				throw new ArgumentNullException("chatSession");
			if (viewer == null)
				throw new ArgumentNullException("viewer");

			_viewer = viewer;
			_chatSession = chatSession;

			_profileOptions = ApplicationState.Instance.ProfileOptions;
			_showTimes = _profileOptions.ChatShowTimes;
			_showNames = _profileOptions.ChatShowNames;
			_oneLine = _profileOptions.ChatOneLine;
			_showHistory = _profileOptions.AutoIncludeChatHistory;
			_useCustomColors = !_profileOptions.ChatUseSkinStyles;

			hookEvents(true);

			Reparse();
		}

		private void hookEvents(bool enable)
		{
			if (enable)
			{
				// Weak managers stop the session and the options from keeping this helper alive.
				// The empty property name subscribes to changes of every property.
				CollectionChangedEventManager.AddListener(_chatSession.Messages, this);
				PropertyChangedEventManager.AddListener(_profileOptions, this, string.Empty);
			}
			else
			{
				CollectionChangedEventManager.RemoveListener(_chatSession.Messages, this);
				PropertyChangedEventManager.RemoveListener(_profileOptions, this, string.Empty);
			}
		}

		/// <summary>
		/// Events are routed by manager type; returning false for any other manager tells WPF the
		/// event was not handled.
		/// </summary>
		bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType == typeof(PropertyChangedEventManager))
			{
				ProfileOptionsChanged(sender, (PropertyChangedEventArgs)e);
			}
			else if (managerType == typeof(CollectionChangedEventManager))
			{
				ChatMessagesChanged(sender, (NotifyCollectionChangedEventArgs)e);
			}
			else
			{
				return false;
			}

			return true;
		}

		// external users cannot rely on their destructors / garbage collectors
		// to call this method in order to clean up the event manager hookups.
		public void Close()
		{
			hookEvents(false);
		}

		/// <summary>
		/// A fresh document is built instead of clearing the old one: styles first, then history if
		/// enabled, then the current messages. The viewer gets the new document only as the last
		/// step.
		/// </summary>
		public void Reparse()
		{
			OnReparsing();

			FlowDocument doc = CreateDocument();
			CreateStyles(doc);
			// Must be reset before any message is added, so the first message in the new document
			// gets no leading line breaks.
			_documentEmpty = true;
			if (_showHistory)
				AddMessage(doc, _chatSession.History);
			AddMessage(doc, _chatSession.Messages);
			SetFlowDocument(doc);
		}

		private void ProfileOptionsChanged(object sender, PropertyChangedEventArgs e)
		{
			// A null or empty property name means everything changed, so every handler runs.
			// Several options may then each trigger their own Reparse, and the styles may be
			// rebuilt twice.
			bool all = string.IsNullOrEmpty(e.PropertyName);

			if (all || "ChatUseSkinStyles" == e.PropertyName)
				ProfileOptions_ChatUseSkinStylesChanged(sender, e);
			if (all || "ChatShowTimes" == e.PropertyName)
				ProfileOptions_ChatShowTimesChanged(sender, e);
			if (all || "ChatOneLine" == e.PropertyName)
				ProfileOptions_ChatOneLineChanged(sender, e);
			if (all || "ChatShowNames" == e.PropertyName)
				ProfileOptions_ChatShowNamesChanged(sender, e);
			if (all || "ChatStyles" == e.PropertyName)
				ProfileOptions_ChatStylesChanged(sender, e);
			if (all || "AutoIncludeChatHistory" == e.PropertyName)
				ProfileOptions_AutoIncludeChatHistoryChanged(sender, e);
		}

		/// <summary>
		/// Reparses only when the cached value really changes, so repeated notifications of the
		/// same value don't rebuild the document.
		/// </summary>
		private void ProfileOptionsChangedSetter(ref bool cached, bool newValue)
		{
			if (cached == newValue)
				return;

			cached = newValue;
			Reparse();
		}

		private void ProfileOptions_ChatShowTimesChanged(object sender, EventArgs e)
		{
			ProfileOptionsChangedSetter(ref _showTimes, _profileOptions.ChatShowTimes);
		}

		private void ProfileOptions_ChatShowNamesChanged(object sender, EventArgs e)
		{
			ProfileOptionsChangedSetter(ref _showNames, _profileOptions.ChatShowNames);
		}

		private void ProfileOptions_ChatOneLineChanged(object sender, EventArgs e)
		{
			ProfileOptionsChangedSetter(ref _oneLine, _profileOptions.ChatOneLine);
		}

		private void ProfileOptions_AutoIncludeChatHistoryChanged(object sender, EventArgs e)
		{
			ProfileOptionsChangedSetter(ref _showHistory, _profileOptions.AutoIncludeChatHistory);
		}

		private void ProfileOptions_ChatUseSkinStylesChanged(object sender, EventArgs e)
		{
			bool customColors = !_profileOptions.ChatUseSkinStyles;
			if (_useCustomColors == customColors)
				return;

			_useCustomColors = customColors;

			// restyle the current document rather than reparsing it
			ProfileOptions_ChatStylesChanged(sender, e);
		}

		private void ProfileOptions_ChatStylesChanged(object sender, EventArgs e)
		{
			// Inlines reference their styles by key through SetResourceReference, so replacing the
			// resources restyles the existing text without rebuilding it.
			if (_viewer.Document != null)
				CreateStyles(_viewer.Document);
		}

		// Document general functions

		private void CreateStyles(FlowDocument doc)
		{
			// With skin styles in use, the resources stay empty, and the inlines' keys resolve
			// against resources outside the document.
			doc.Resources.Clear();
			if (_useCustomColors)
			{
				ChatStyles chatStyles = _profileOptions.ChatStyles;

				doc.Resources.Add("AppMessageStyle",
					CreateStyle(chatStyles.AppMessage)
				);

				doc.Resources.Add("BuddyNameStyle",
					CreateStyle(chatStyles.BuddyName)
				);

				doc.Resources.Add("BuddyTimeStyle",
					CreateStyle(chatStyles.BuddyTime)
				);

				doc.Resources.Add("BuddyTextStyle",
					CreateStyle(chatStyles.BuddyText)
				);

				doc.Resources.Add("HyperlinkStyle",
					CreateStyle(chatStyles.HyperLink)
				);

				doc.Resources.Add("MyNameStyle",
					CreateStyle(chatStyles.MyName)
				);

				doc.Resources.Add("MyTimeStyle",
					CreateStyle(chatStyles.MyTime)
				);

				doc.Resources.Add("MyTextStyle",
					CreateStyle(chatStyles.MyText)
				);

				doc.Resources.Add("OutputBackgroundBrush",
					new SolidColorBrush(ConvertColor(chatStyles.OutputBackColor))
				);
			}
		}

		/// <summary>
		/// Maps a message part to its style key: hyperlinks share one key whatever the sender, and
		/// the other parts get a prefix chosen by the sender.
		/// </summary>
		private string CreateResourceName(int from, ChatResourceTarget target)
		{
			switch (target)
			{
				case ChatResourceTarget.Hyperlink:
					return "HyperlinkStyle";
				case ChatResourceTarget.Name:
					return CreateResourceName(from, "NameStyle");
				case ChatResourceTarget.Text:
					return CreateResourceName(from, "TextStyle");
				case ChatResourceTarget.Time:
					return CreateResourceName(from, "TimeStyle");
				default:
					return null;
			}
		}

		/// <summary>
		/// The owner check comes first, so the owner always gets My styles. Any other sender with
		/// ID 3 gets AppMessageStyle for every part, and everyone else gets Buddy styles. For
		/// example, from=7 with "TimeStyle" gives "BuddyTimeStyle".
		/// </summary>
		private string CreateResourceName(int from, string end)
		{
			if (from == _chatSession.OwnerID)
				return "My" + end;

			if (from == 3)
				return "AppMessageStyle";

			return "Buddy" + end;
		}

		public static Color ConvertColor(DrawingColor color)
		{
			// All four channels are copied, so transparency is kept.
			return Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		public static Style CreateStyle(RichStyle richStyle)
		{
			Style style = new Style();
			// Only colour, family, bold, italic and size are carried over from the drawing font
			// and colours.
			style.Setters.Add(new Setter(Block.ForegroundProperty, new SolidColorBrush(ConvertColor(richStyle.ForeColor))));
			style.Setters.Add(new Setter(Block.BackgroundProperty, new SolidColorBrush(ConvertColor(richStyle.BackColor))));
			style.Setters.Add(new Setter(Block.FontFamilyProperty, new FontFamily(richStyle.Font.FontFamily.Name)));
			style.Setters.Add(new Setter(Block.FontWeightProperty, richStyle.Font.Bold ? FontWeights.Bold : FontWeights.Normal));
			style.Setters.Add(new Setter(Block.FontStyleProperty, richStyle.Font.Italic ? FontStyles.Italic : FontStyles.Normal));
			// System.Drawing sizes are in points; WPF uses device independent pixels (1/96 inch).
			// Round to whole points first: 10.5pt becomes 11pt, which is 11 * 96 / 72 ≈ 14.67
			// DIPs.
			double size = Math.Round((double)richStyle.Font.SizeInPoints, MidpointRounding.AwayFromZero); // round to whole points
			style.Setters.Add(new Setter(Block.FontSizeProperty, size * 96 / 72)); // points to DIPs
			return (style);
		}

		private FlowDocument CreateDocument()
		{
			FlowDocument doc = new FlowDocument();

			// Set as a resource reference so the background follows OutputBackgroundBrush as
			// CreateStyles adds or clears it.
			doc.SetResourceReference(
				FlowDocument.BackgroundProperty, "OutputBackgroundBrush");
			doc.TextAlignment = TextAlignment.Left;

			doc.IsHyphenationEnabled = false;
			doc.IsOptimalParagraphEnabled = false;
			doc.Typography.Kerning = true;
			doc.Typography.Variants = FontVariants.Normal;
			doc.LineStackingStrategy = LineStackingStrategy.MaxHeight;
			doc.PagePadding = new Thickness(5);

			// Every message is appended to this single paragraph; AddInline and IsDocumentEmpty
			// throw if it isn't the first block.
			doc.Blocks.Add(new Paragraph());

			return doc;
		}

		private void SetFlowDocument(FlowDocument doc)
		{
			_viewer.Document = doc;
		}

		private bool IsDocumentEmpty(FlowDocument doc)
		{
			Paragraph p = doc.Blocks.FirstBlock as Paragraph;
			if (p == null)
				throw new InvalidOperationException("The first block of Comrade's Chat Document isn't a paragraph!");
			return (p.Inlines.Count <= 0);
		}

		private void ChatMessagesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only additions are appended in place; removals, replacements, moves and resets
			// rebuild the whole document from the session.
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				// New items go into whatever document the viewer currently shows.
				AddMessage(_viewer.Document, e.NewItems);
			}
			else
			{
				Reparse();
			}
		}

		private void AddMessage(FlowDocument doc, IList messages)
		{
			foreach (object o in messages)
			{
				// Items that are not a Message are skipped.
				if (o is Message)
					AddMessageInternal(doc, (Message)o);
			}
		}

		private void AddMessage(FlowDocument doc, Message message)
		{
			AddMessageInternal(doc, message);
		}

		private void AddMessageInternal(FlowDocument doc, Message message)
		{
			// Messages are separated by one line break in one-line mode and by two (a blank line)
			// otherwise.
			if (!_documentEmpty)
			{
				AddInline(doc, new LineBreak());
				if (!_oneLine)
					AddInline(doc, new LineBreak());
			}

			string text;

			if (_showTimes)
			{
				// With names hidden, the time is followed by ": " (e.g. "[12:00] : text"); with
				// names shown, the name run supplies the colon instead.
				text = string.Format("[{0}] {1}", message.Time, _showNames ? "" : ": ");
				AddInline(doc, new Run(text), CreateResourceName(message.From, ChatResourceTarget.Time));
			}

			if (_showNames)
			{
				text = string.Format("{0}: ", GetProfileName(message.From));
				AddInline(doc, new Run(text), CreateResourceName(message.From, ChatResourceTarget.Name));
			}

			// In multi-line mode the header (time and name) sits on its own line above the text.
			if (!_oneLine)
				AddInline(doc, new LineBreak());

			// URL matches are walked left to right, and index marks the end of the last text
			// consumed. The plain text between matches goes out as styled text runs.
			MatchCollection matches = _urlParser.Matches(message.Text);
			int index = 0;

			foreach (Match match in matches)
			{
				if (index != match.Index)
					AddInline(
						doc,
						new Run(message.Text.Substring(index, match.Index - index)),
						CreateResourceName(message.From, ChatResourceTarget.Text)
					);

				string url = message.Text.Substring(match.Index, match.Length);
				string fixedUrl = FixUrl(url);
				Uri uri;

				if (Uri.TryCreate(fixedUrl, UriKind.Absolute, out uri))
				{
					Hyperlink hyperlink = new Hyperlink(new Run(url));
					hyperlink.NavigateUri = uri;
					hyperlink.Click += LinkClicked;

					AddInline(
						doc,
						hyperlink,
						CreateResourceName(message.From, ChatResourceTarget.Hyperlink)
					);
				}
				else
				{
					AddInline(
						doc,
						new Run(url),
						CreateResourceName(message.From, ChatResourceTarget.Text)
					);
				}

				index = match.Index + match.Length;
			}

			// Emits any text after the last match; a message with no matches is emitted whole
			// here.
			if (index != message.Text.Length)
				AddInline(
					doc,
					new Run(message.Text.Substring(index, message.Text.Length - index)),
					CreateResourceName(message.From, ChatResourceTarget.Text)
				);

			// The message is marked read whenever it is rendered, including on every reparse.
			message.Read = true;
		}

		private void LinkClicked(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = e.Source as Hyperlink;
			if (hyperlink == null)
				return;

			// The link's absolute URI is turned into a Location, and nothing happens unless the
			// application reports it can go there.
			Location location = Location.Create(hyperlink.NavigateUri.AbsoluteUri);

			if (ApplicationState.Instance.CanGoToLocation(location))
			{
				BelbeTia.Services.Service service =
					ApplicationState.Instance.GetCompatibleService(location.Protocol);

				if (service != null && service.Installed && location.Link == BelbeTia.GOA.LocationLink.Join
					&& ApplicationState.Instance.CanQueryGame(service))
				{
					ApplicationState.Instance.GoToLocation(
						location, null
					); 
				}
				else
					ApplicationState.Instance.GoToLocation(location, null);
			}
		}

		private void AddInline(FlowDocument doc, Inline inline, string key)
		{
			AddInline(doc, inline);
			// The style is attached by key after the inline is added, so it resolves against the
			// document's resources and follows later restyles.
			inline.SetResourceReference(FrameworkContentElement.StyleProperty, key);
		}

		private void AddInline(FlowDocument doc, Inline inline)
		{
			Paragraph p = doc.Blocks.FirstBlock as Paragraph;
			if (p == null)
				throw new InvalidOperationException("The first block of Comrade's Chat Document isn't a paragraph!");

			// Any inline, line breaks included, clears the empty flag.
			_documentEmpty = false;

			p.Inlines.Add(inline);
		}

		private string FixUrl(string url)
		{
			// Only "://" counts as a scheme; text without it is treated as a bare host.
			int i = url.IndexOf("://");
			return (i == -1) ? ("http://" + url) : url;
		}

		private string GetProfileName(int id)
		{
			Profile profile = ApplicationState.Instance.Connection.GetProfile(id);
			// Falls back to the numeric ID when there is no profile or its unique nick is empty.
			if ((profile != null) && (!String.IsNullOrEmpty(profile.UniqueNick)))
				return profile.UniqueNick;

			return id.ToString();
		}

		private enum ChatResourceTarget
		{
			Name,
			Time,
			Text,
			Hyperlink
		}

		/// <summary>
		/// Cleared by AddInline and reset by Reparse.
		/// </summary>
		private bool _documentEmpty = true;  // first one can have no <BR>'s.

		private static string _urlRegex = @"(\w+\:\/\/)([\w\:.]*)(\/[^\s]*\b)?|([A-Z0-9._%+-]+\.(?:com|org|net|gov|mil|biz|info|mobi|name|aero|jobs|museum)(\/[^\s]*\b)?\b)";
		/// <summary>
		/// Compiled once and shared by every helper.
		/// </summary>
		private static Regex _urlParser
			= new Regex(_urlRegex, RegexOptions.Compiled | RegexOptions.IgnoreCase);

	}
}
