/// <summary>
/// Result of a framework operation: zero is success, under any of its names.
/// </summary>
public enum gtErrorCode
{
	Success = 0,
	Ok = Success,
	SUCCESS = Success,
	GT_ALL_OK = Success,
	NONE = Success,
	BadOperation,
	BadData,
	BadDataCode,
	BadHandle,
	BadHash,
	BadVersion,
	Duplicate,
	EndOfFile,
	IndexOutOfBounds,
	MalformedUrl,
	NotBlFile,
	OutOfSpace,
	ReadFailed
}
