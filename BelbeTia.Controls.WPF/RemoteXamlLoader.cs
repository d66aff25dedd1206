using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// Shows the loose XAML found at Source (a web page's layout, a template). The XAML takes
	/// the loader's DataContext, and its relative URIs are read from beside Source. State tells
	/// how far the loading went.
	/// </summary>
	public class RemoteXamlLoader : HttpControl
	{
		private static readonly DependencyPropertyKey StatePropertyKey = DependencyProperty.RegisterReadOnly("State", typeof(RemoteXamlLoaderState),
			typeof(RemoteXamlLoader), new FrameworkPropertyMetadata(RemoteXamlLoaderState.None));
		public static readonly DependencyProperty StateProperty = StatePropertyKey.DependencyProperty;

		public RemoteXamlLoaderState State
		{
			get { return (RemoteXamlLoaderState)GetValue(StateProperty); }
			private set { SetValue(StatePropertyKey, value); }
		}

		protected override void OnLoading(Uri source)
		{
			State = source == null ? RemoteXamlLoaderState.None : RemoteXamlLoaderState.Loading;
		}

		protected override void OnDownloaded(Uri source, byte[] data, Exception error)
		{
			if (error != null)
			{
				State = RemoteXamlLoaderState.SourceError;
				return;
			}

			try
			{
				ParserContext context = new ParserContext();
				context.BaseUri = source;
				Content = XamlReader.Load(new MemoryStream(data), context);
				State = RemoteXamlLoaderState.Loaded;
			}
			catch (Exception)
			{
				State = RemoteXamlLoaderState.ContentError;
			}
		}
	}
}
