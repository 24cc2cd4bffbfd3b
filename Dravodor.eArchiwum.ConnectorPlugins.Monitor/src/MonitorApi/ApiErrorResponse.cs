/*
 * Plain settable data holder for an error body: a type, a title, a numeric status, a detail text
 * and an error code.
 */
namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.MonitorApi
{
	public class ApiErrorResponse
	{
		public string Type { get; set; }
		public string Title { get; set; }
		public int Status { get; set; }
		public string Detail { get; set; }
		public string ErrorCode { get; set; }
	}
}
