namespace Comrade
{
	/// <summary>
	/// The page the options dialog opens on.
	/// </summary>
	public enum OptionsPage
	{
		General,
		Downloads
	}
}
