/*
 * What to do when a document already exists: replace, overwrite, abort or ignore.
 */
namespace zenmetor.Gluon
{
	public enum ExistingDocumentMode
	{
		REPLACE = 0,
		OVERWRITE = 1,
		ABORT = 2,
		IGNORE = 3
	}
}
