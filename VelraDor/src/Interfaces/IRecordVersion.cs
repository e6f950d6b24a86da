/*
 * Declares one method, Migrate, whose result is itself an IRecordVersion, so calls can chain.
 */
namespace VelraDor.Interfaces
{
	public interface IRecordVersion
	{
		IRecordVersion Migrate();
	}
}
