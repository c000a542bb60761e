using System.Security.Principal;

namespace DorriRo_3.Utils {
	class UserUtils {
		/// <summary>
		/// True when the app runs with administrator rights, which installing an update needs.
		/// </summary>
		public static bool IsUserAdmin() {
			WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}
	}
}
