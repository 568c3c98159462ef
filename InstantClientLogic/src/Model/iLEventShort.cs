/*
 * Summary of an event as GetShortEvents deserializes it; both dates are read and written as ISO
 * 8601 strings.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace InstantClientLogic.Model
{
	public  class iLEventShort
	{
		public string _id { get; set; }

		public string Name { get; set; }

		[JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
		public DateTime StartDate { get; set; }

		[JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
		public DateTime EndDate { get;set; }

		public string ServiceURL { get; set; }
	}
}
