namespace BelbeTia.Core
{
	/// <summary>
	/// Gives the value of a named parameter (for example a product's key by its title), or null when it has none.
	/// </summary>
	public interface IParameterProvider
	{
		string GetValue(string param);
	}
}
