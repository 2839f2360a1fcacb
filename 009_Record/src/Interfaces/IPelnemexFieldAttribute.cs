namespace Pelnemex.Interfaces
{
	public interface IPelnemexFieldAttribute
	{
		string Data { get; set; }
	}
}
