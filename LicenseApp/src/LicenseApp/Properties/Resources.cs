/*
 * Gives typed, read-only access to the assembly's embedded resource table. Each static property
 * looks up one named entry through a single ResourceManager, which is created on first use, and
 * passes the culture held in Culture. Almost all entries are the texts and messages that the view
 * models show: titles, button captions and error or success messages. The one binary entry,
 * ca_license, comes back as a byte array. While Culture is null, the ResourceManager resolves each
 * lookup against the current thread's UI culture.
 */
namespace LicenseApp.Properties
{
	/// <summary>
	/// Has only static members; an instance carries no state of its own.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCode]
	public class Resources
	{
		/// <summary>
		/// Null until ResourceManager is first read, then reused by every property below.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;

		/// <summary>
		/// Null by default, which makes every lookup follow the thread's current UI culture.
		/// </summary>
		private static global::System.Globalization.CultureInfo resourceCulture;

		public Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Lazy creation. The base name must match the embedded resource name
				// "LicenseApp.Properties.Resources", or lookups throw
				// MissingManifestResourceException.
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager resourceManager = (resourceMan = new global::System.Resources.ResourceManager("LicenseApp.Properties.Resources", typeof(Resources).Assembly));
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			// Static, so setting it changes the language of every later property read across the
			// whole application, not only in one window.
			set
			{
				resourceCulture = value;
			}
		}

		/// <summary>
		/// GetString returns null when the key is absent from every culture it checks, so a caller
		/// may receive null rather than an exception.
		/// </summary>
		public static string Activate => ResourceManager.GetString("Activate", resourceCulture);

		public static string ActivationFailedMessage => ResourceManager.GetString("ActivationFailedMessage", resourceCulture);

		public static string ActivationSuccessMessage => ResourceManager.GetString("ActivationSuccessMessage", resourceCulture);

		public static string Back => ResourceManager.GetString("Back", resourceCulture);

		public static string ButtonLoadCertificate => ResourceManager.GetString("ButtonLoadCertificate", resourceCulture);

		public static string ButtonSaveLicense => ResourceManager.GetString("ButtonSaveLicense", resourceCulture);

		/// <summary>
		/// The one non-string entry: GetObject returns the stored object, which is cast to a byte
		/// array.
		/// </summary>
		public static byte[] ca_license
		{
			get
			{
				object @object = ResourceManager.GetObject("ca_license", resourceCulture);
				// A missing entry gives null through this cast; an entry of another type makes the
				// cast throw InvalidCastException.
				return (byte[])@object;
			}
		}

		public static string ErrorTitle => ResourceManager.GetString("ErrorTitle", resourceCulture);

		public static string Exit => ResourceManager.GetString("Exit", resourceCulture);

		public static string InfoTitle => ResourceManager.GetString("InfoTitle", resourceCulture);

		public static string InputActivationKey => ResourceManager.GetString("InputActivationKey", resourceCulture);

		public static string LicenseFilePathIsNull => ResourceManager.GetString("LicenseFilePathIsNull", resourceCulture);

		public static string LicenseKeyString => ResourceManager.GetString("LicenseKeyString", resourceCulture);

		public static string LoadingText => ResourceManager.GetString("LoadingText", resourceCulture);

		public static string NetworkNotAvailableMessage => ResourceManager.GetString("NetworkNotAvailableMessage", resourceCulture);

		public static string Next => ResourceManager.GetString("Next", resourceCulture);

		public static string NoActivationKeyMessage => ResourceManager.GetString("NoActivationKeyMessage", resourceCulture);

		public static string OfflineLicenseText => ResourceManager.GetString("OfflineLicenseText", resourceCulture);

		public static string OfflineLicenseTitle => ResourceManager.GetString("OfflineLicenseTitle", resourceCulture);

		public static string OnlineLicenseText => ResourceManager.GetString("OnlineLicenseText", resourceCulture);

		public static string OnlineLicenseTitle => ResourceManager.GetString("OnlineLicenseTitle", resourceCulture);

		public static string Register => ResourceManager.GetString("Register", resourceCulture);

		public static string RegisterKeyIsEmptyMessage => ResourceManager.GetString("RegisterKeyIsEmptyMessage", resourceCulture);

		public static string RegisterKeyNotValid => ResourceManager.GetString("RegisterKeyNotValid", resourceCulture);

		public static string RegisterKeyString => ResourceManager.GetString("RegisterKeyString", resourceCulture);

		public static string RegisterKeyTitle => ResourceManager.GetString("RegisterKeyTitle", resourceCulture);

		public static string RegistryKeyExpire => ResourceManager.GetString("RegistryKeyExpire", resourceCulture);

		public static string RegKeyExpireMessage => ResourceManager.GetString("RegKeyExpireMessage", resourceCulture);

		public static string ReinstallAppMessage => ResourceManager.GetString("ReinstallAppMessage", resourceCulture);

		public static string SelectLicenseFile => ResourceManager.GetString("SelectLicenseFile", resourceCulture);

		public static string SelectLicenseTitle => ResourceManager.GetString("SelectLicenseTitle", resourceCulture);

		public static string ServerNotAvailableMessage => ResourceManager.GetString("ServerNotAvailableMessage", resourceCulture);

		public static string ServerNotCertificate => ResourceManager.GetString("ServerNotCertificate", resourceCulture);

		public static string ServerNotConfig => ResourceManager.GetString("ServerNotConfig", resourceCulture);

		public static string ServerNotResponse => ResourceManager.GetString("ServerNotResponse", resourceCulture);

		/// <summary>
		/// These suffixed names are separate, independent keys. Nothing in this class maps a number
		/// to an entry, so a caller must use the exact property it wants.
		/// </summary>
		public static string ServerNotResponse_1 => ResourceManager.GetString("ServerNotResponse_1", resourceCulture);

		public static string ServerNotResponse_101 => ResourceManager.GetString("ServerNotResponse_101", resourceCulture);

		public static string ServerNotResponse_102 => ResourceManager.GetString("ServerNotResponse_102", resourceCulture);

		public static string ServerNotResponse_104 => ResourceManager.GetString("ServerNotResponse_104", resourceCulture);

		public static string ServerNotResponse_105 => ResourceManager.GetString("ServerNotResponse_105", resourceCulture);

		public static string ServerNotResponse_999 => ResourceManager.GetString("ServerNotResponse_999", resourceCulture);

		public static string ServerNotResponseErrorCode => ResourceManager.GetString("ServerNotResponseErrorCode", resourceCulture);

		public static string Title => ResourceManager.GetString("Title", resourceCulture);
	}
}
