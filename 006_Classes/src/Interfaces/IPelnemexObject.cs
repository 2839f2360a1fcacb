namespace Pelnemex.Interfaces
{
	public interface IPelnemexObject
	{
		IAccessInfoList AccessList { get; set; }
	}
}
