#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("WDM.Droid.Resource", IsApplication=true)]

namespace WDM.Droid {
	
	
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7F070000
			public const int notification_icon_new = 2131165184;
			
			// aapt resource value: 0x7F070001
			public const int wdm_logo = 2131165185;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7F0E0000
			public const int WDMSQLite = 2131623936;
			
			// aapt resource value: 0x7F0E0001
			public const int stopin15 = 2131623937;
			
			// aapt resource value: 0x7F0E0002
			public const int stopnow = 2131623938;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7F120000
			public const int image_share_filepaths = 2131886080;
			
			// aapt resource value: 0x7F120001
			public const int standalone_badge = 2131886081;
			
			// aapt resource value: 0x7F120002
			public const int standalone_badge_gravity_bottom_end = 2131886082;
			
			// aapt resource value: 0x7F120003
			public const int standalone_badge_gravity_bottom_start = 2131886083;
			
			// aapt resource value: 0x7F120004
			public const int standalone_badge_gravity_top_start = 2131886084;
			
			// aapt resource value: 0x7F120005
			public const int standalone_badge_offset = 2131886085;
			
			// aapt resource value: 0x7F120006
			public const int xamarin_essentials_fileprovider_file_paths = 2131886086;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
