namespace Pelnemex.Interfaces
{
	public interface IPointerFileSearchLeaf
	{
	}
}
