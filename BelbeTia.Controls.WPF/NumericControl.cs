using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// A text box for a whole number between Min and Max. Only digits (and a leading minus sign
	/// when Min is below zero) can be typed or pasted; a number above Max becomes Max at once,
	/// one below Min becomes Min when the box loses the focus. The box may be left empty.
	/// </summary>
	public class NumericControl : TextBox
	{
		public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(int), typeof(NumericControl),
			new FrameworkPropertyMetadata(int.MinValue));

		public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(int), typeof(NumericControl),
			new FrameworkPropertyMetadata(int.MaxValue, new PropertyChangedCallback(OnMaxChanged)));

		public NumericControl()
		{
			DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(OnPasting));
		}

		public int Min
		{
			get { return (int)GetValue(MinProperty); }
			set { SetValue(MinProperty, value); }
		}

		public int Max
		{
			get { return (int)GetValue(MaxProperty); }
			set { SetValue(MaxProperty, value); }
		}

		private static void OnMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((NumericControl)d).clampToMax();
		}

		/// <summary>
		/// True when the text would read as a number (or the start of one) once newText replaces
		/// the selection.
		/// </summary>
		private bool accepts(string newText)
		{
			string text = Text.Substring(0, SelectionStart) + newText + Text.Substring(SelectionStart + SelectionLength);
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsDigit(text[i]) && !(i == 0 && text[i] == '-' && Min < 0))
					return false;
			}
			return true;
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			if (!accepts(e.Text))
				e.Handled = true;
			base.OnPreviewTextInput(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// A space raises no text input in a text box, so it is stopped here.
			if (e.Key == Key.Space)
				e.Handled = true;
			base.OnPreviewKeyDown(e);
		}

		private void OnPasting(object sender, DataObjectPastingEventArgs e)
		{
			string text = e.DataObject.GetData(typeof(string)) as string;
			if (text == null || !accepts(text))
				e.CancelCommand();
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			clampToMax();
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			int value;
			if (int.TryParse(Text, out value) && value < Min)
				Text = Min.ToString();
			base.OnLostKeyboardFocus(e);
		}

		private void clampToMax()
		{
			int value;
			if (int.TryParse(Text, out value) && value > Max)
			{
				Text = Max.ToString();
				CaretIndex = Text.Length;
			}
		}
	}
}
