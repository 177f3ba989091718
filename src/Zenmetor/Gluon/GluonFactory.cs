/*
 * Contract for any object that supplies a Gluon instance.
 */
namespace zenmetor.Gluon
{
	public interface GluonFactory
	{
		Gluon Gluon { get; }
	}
}
