/*
 * Holds string keys for sharing fields; TabStyle.ToJSON writes the permission and resharing keys.
 */
using System.Data.SqlClient;
using TelneNo;

namespace LorreLio {
	public sealed class eJSONUserSharing {
		public const string Permission = "permission";
		public const string Resharing = "resharing";
		public const string Writable = "writable";
	}
}
