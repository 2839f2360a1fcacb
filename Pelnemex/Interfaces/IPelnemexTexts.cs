/*
 * A generic interface over EnumType that declares no members.
 */
namespace Pelnemex.Interfaces
{
	public interface IPelnemexTexts<EnumType>
	{
	}
}
