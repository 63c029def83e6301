#pragma warning disable 1591

namespace com.evrenia.roedroid {
	
	
	/// <summary>
	///  Fake Resource* wrapper class to work around design-time errors in VS2010.
	///  This class has all of the same fields and nested classes as the real Resource
	///  class, but every value is 0 regardless.  The real designer.cs is generated
	///  behind the scenes as part of each build to provide valid resource values.
	/// 
	///  * &quot;Resource&quot; can come from any namespace that ends with &quot;.Resource&quot;.  The namespace must 
	///    have a resources.arsc mapping to allow startup initialization of these fields.
	///  * n.b. only one of these will ever be output per project, it can live in any namespace
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
			global::Xamarin.InAppBilling.Resource.String.library_name = global::com.evrenia.roedroid.Resource.String.library_name;
		}
		
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f060000
			public const int black = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int white = 2131099649;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int G_AppIco36x36 = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int G_AppIco48x48 = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int G_AppIco512x512 = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int G_AppIco72x72 = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int G_AppIco96x96 = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int greenprogress = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int icon = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int M_BG_Loading = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int Notif = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int refresh = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int smallx = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int Splash01 = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int x = 2130837516;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f090000
			public const int _hint = 2131296256;
			
			// aapt resource value: 0x7f090003
			public const int _layout = 2131296259;
			
			// aapt resource value: 0x7f090001
			public const int _localurl = 2131296257;
			
			// aapt resource value: 0x7f090006
			public const int _mainwebview = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int _notifImage = 2131296263;
			
			// aapt resource value: 0x7f090009
			public const int _notifText1 = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public const int _notifText2 = 2131296266;
			
			// aapt resource value: 0x7f090008
			public const int _notifTitle = 2131296264;
			
			// aapt resource value: 0x7f090002
			public const int _ok = 2131296258;
			
			// aapt resource value: 0x7f090004
			public const int _progress = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int _version = 2131296261;
			
			// aapt resource value: 0x7f090015
			public const int accountrecovery = 2131296277;
			
			// aapt resource value: 0x7f090014
			public const int buy50servants = 2131296276;
			
			// aapt resource value: 0x7f09000b
			public const int close = 2131296267;
			
			// aapt resource value: 0x7f09000f
			public const int deeprefresh = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int hidedevmenu = 2131296272;
			
			// aapt resource value: 0x7f090019
			public const int localurl = 2131296281;
			
			// aapt resource value: 0x7f09001a
			public const int localurltest = 2131296282;
			
			// aapt resource value: 0x7f09000d
			public const int music = 2131296269;
			
			// aapt resource value: 0x7f090016
			public const int production = 2131296278;
			
			// aapt resource value: 0x7f090012
			public const int rateapp = 2131296274;
			
			// aapt resource value: 0x7f09000c
			public const int refresh = 2131296268;
			
			// aapt resource value: 0x7f090011
			public const int reset = 2131296273;
			
			// aapt resource value: 0x7f09000e
			public const int sfx = 2131296270;
			
			// aapt resource value: 0x7f090017
			public const int staging = 2131296279;
			
			// aapt resource value: 0x7f090018
			public const int testing = 2131296280;
			
			// aapt resource value: 0x7f090013
			public const int toasttracing = 2131296275;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int Local = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int Main = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int Notif = 2130903042;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Menu {
			
			// aapt resource value: 0x7f080000
			public const int MainMenu = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int MainMenuD = 2131230721;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7f040000
			public const int m_01A_underscore_loop = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int sfx_building_enter = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int sfx_event_defeat = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int sfx_event_levelup = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int sfx_event_reward = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int sfx_event_spell = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int sfx_event_victory = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int sfx_menu_exit = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int sfx_ui_action_click = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int sfx_ui_action_open = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int sfx_ui_action_scroll = 2130968586;
			
			// aapt resource value: 0x7f04000b
			public const int sfx_ui_action_swipe = 2130968587;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f050003
			public const int Attack = 2131034115;
			
			// aapt resource value: 0x7f050004
			public const int BPEnding = 2131034116;
			
			// aapt resource value: 0x7f05000f
			public const int Cancel = 2131034127;
			
			// aapt resource value: 0x7f050005
			public const int ClanInvite = 2131034117;
			
			// aapt resource value: 0x7f050006
			public const int Email = 2131034118;
			
			// aapt resource value: 0x7f050007
			public const int Inactive = 2131034119;
			
			// aapt resource value: 0x7f050010
			public const int NoConnectivity = 2131034128;
			
			// aapt resource value: 0x7f050011
			public const int NoPlayStore = 2131034129;
			
			// aapt resource value: 0x7f05000d
			public const int OK = 2131034125;
			
			// aapt resource value: 0x7f050008
			public const int Quest = 2131034120;
			
			// aapt resource value: 0x7f050001
			public const int ROE = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int ROEPackage = 2131034114;
			
			// aapt resource value: 0x7f050009
			public const int Research = 2131034121;
			
			// aapt resource value: 0x7f050012
			public const int SomethingHappened = 2131034130;
			
			// aapt resource value: 0x7f05000a
			public const int TakingAVillage = 2131034122;
			
			// aapt resource value: 0x7f05000e
			public const int TryAgain = 2131034126;
			
			// aapt resource value: 0x7f050000
			public const int library_name = 2131034112;
			
			// aapt resource value: 0x7f050013
			public const int title_alert = 2131034131;
			
			// aapt resource value: 0x7f05000b
			public const int login = 2131034123;
			
			// aapt resource value: 0x7f05000c
			public const int refresh = 2131034124;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Style {
			
			// aapt resource value: 0x7f070001
			public const int Theme_Main = 2131165185;
			
			// aapt resource value: 0x7f070000
			public const int Theme_Splash = 2131165184;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
