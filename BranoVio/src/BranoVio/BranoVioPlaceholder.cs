/*
 * An empty public class with only a parameterless constructor.
 */
namespace BranoVio
{
	public class BranoVioPlaceholder
	{
		public BranoVioPlaceholder()
		{
		}
	}
}
