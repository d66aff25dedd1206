using System;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// Where a RemoteXamlLoader stands with its Source.
	/// </summary>
	public enum RemoteXamlLoaderState
	{
		/// <summary>No Source is set.</summary>
		None,
		/// <summary>The XAML is being downloaded.</summary>
		Loading,
		/// <summary>The XAML is shown.</summary>
		Loaded,
		/// <summary>The Source could not be downloaded.</summary>
		SourceError,
		/// <summary>What was downloaded is no XAML that can be shown.</summary>
		ContentError
	}
}
