using System.ComponentModel.DataAnnotations;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.MonitorApi
{
	/// <summary>
	/// Error report sent to MonitorAPI. The attributes describe the limits the API enforces, but
	/// nothing here validates them before sending. For example, a long list of missing parameters
	/// could exceed the 4000 characters allowed for OpisBledu.
	/// </summary>
	public partial class BladMonitoringuRequest
	{
		/// <summary>
		/// NIP identyfikujący klienta
		/// </summary>
		[Required]
		[StringLength(50)]
		public string Nip { get; set; }

		/// <summary>
		/// Unikalny identyfikator instalacji klienta (GUID z KonfiguracjaIdentyfikatoraKlienta)
		/// </summary>
		[Required]
		[StringLength(50)]
		public string IdInstalacji { get; set; }

		/// <summary>
		/// Unikalny identyfikator klienta systemu Hurt.
		/// </summary>
		[StringLength(256)]
		public string PsId { get; set; }

		/// <summary>
		/// Typ błędu
		/// </summary>
		[Required]
		[StringLength(256)]
		public string TypBledu { get; set; }

		/// <summary>
		/// Szczegółowy opis błędu
		/// </summary>
		[Required]
		[StringLength(4000)]
		public string OpisBledu { get; set; }
	}
}
