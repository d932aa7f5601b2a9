#pragma warning disable 1591

namespace TalveTro.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.0.0.73")]
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Attribute {
			public const int menu = 2130771968;
		}
		
		public partial class Id {
			public const int action_bills = 2131034122;
			public const int action_dashboard = 2131034119;
			public const int action_more = 2131034123;
			public const int action_payments = 2131034121;
			public const int action_usage = 2131034120;
			public const int bottom_navigation = 2131034114;
			public const int content = 2131034113;
			public const int coordinator = 2131034112;
			public const int imageViewLogo = 2131034118;
			public const int progress_message = 2131034115;
			public const int title = 2131034117;
			public const int toolbar = 2131034116;
		}
		
		public partial class Layout {
			public const int activity_main = 2130837504;
			public const int progress_dialog = 2130837505;
			public const int Tabbar = 2130837506;
			public const int Toolbar = 2130837507;
		}
		
		public partial class Menu {
			public const int bottom_navigation_menu = 2130968576;
		}
		
		public partial class String {
			public const int app_name = 2130903040;
			public const int tab_bills = 2130903044;
			public const int tab_dashboard = 2130903041;
			public const int tab_more = 2130903045;
			public const int tab_payments = 2130903043;
			public const int tab_usage = 2130903042;
		}
	}
}
#pragma warning restore 1591
