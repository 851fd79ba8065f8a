// Stand-in for the iOS native plugin's result model (SA.Common.Models.Result and its Error): whether
// a cloud or Game Center call succeeded, and why not.
namespace SA.Common.Models
{
	public class Result
	{
		public Result(Error error)
		{
			Error = error;
		}

		public Error Error { get; private set; }

		public bool IsSucceeded
		{
			get { return Error == null; }
		}
	}

	public class Error
	{
		public Error(int code, string message)
		{
			Code = code;
			Message = message;
		}

		public int Code { get; private set; }
		public string Message { get; private set; }
	}
}
