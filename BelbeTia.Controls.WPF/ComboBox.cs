using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// A combo box whose editable text can be limited in length.
	/// </summary>
	public class ComboBox : System.Windows.Controls.ComboBox
	{
		public static readonly DependencyProperty MaxLengthProperty = TextBox.MaxLengthProperty.AddOwner(typeof(ComboBox));

		/// <summary>
		/// The most characters that can be typed in the box when IsEditable is set (0: no limit).
		/// </summary>
		public int MaxLength
		{
			get { return (int)GetValue(MaxLengthProperty); }
			set { SetValue(MaxLengthProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			TextBox box = GetTemplateChild("PART_EditableTextBox") as TextBox;
			if (box != null)
			{
				Binding binding = new Binding("MaxLength");
				binding.Source = this;
				box.SetBinding(TextBox.MaxLengthProperty, binding);
			}
		}
	}
}
