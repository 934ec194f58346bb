using System;
using System.Linq;

namespace AldeVel.Models
{
	/// <summary>
	/// Site kinds: a normal site or the root site.
	/// </summary>
	public enum SiteTypes
	{
		Normal,
		Root
	}

	/// <summary>
	/// An enumeration of supported services in the Valvavel core. Some of these services are
	/// rudimentary while other being full functioning servers.
	/// </summary>
	public enum ServiceType
	{
		/// <summary>
		/// This is the server performing the main task of handling communications and later
		/// will take on more and more tasks.
		/// </summary>
		Server,
		/// <summary>
		/// This is the rudimentary Media Server that simply acts as a mediator and central
		/// collection point of the media that is shared between all servers and player. It
		/// is configured to use a shared media folder avialable to all servers and players.
		/// </summary>
		MediaServer,
		/// <summary>
		/// Sync server that will handle synchronizations of media and information to and from
		/// other systems.
		/// </summary>
		Sync,
		/// <summary>
		/// Converter and ConferenceImporter have no description; their numeric values follow on
		/// from Sync, so inserting a member earlier would shift them.
		/// </summary>
		Converter,
		ConferenceImporter
	}

	/// <summary>
	/// An enumeration of the different user types that are supported in the system
	/// </summary>
	public enum UserTypes
	{
		/// <summary>
		/// An identity that represent a player. Each player has its own identity that it
		/// uses to identify itself.
		/// </summary>
		Player,
		/// <summary>
		/// A normal user typically has two roles that it can play, either as a creator of
		/// an event or as a viewer of an event. How the user in in these roles depends on
		/// the permissions.
		/// </summary>
		Normal,
		/// <summary>
		/// An administrator is the highest human level role that is available in the system.
		/// An Administrator should be able to see and update any part of the system.
		/// </summary>
		Admin,
		/// <summary>
		/// A user that is only a site administrator, which means that it can administrate
		/// everything within a site.
		/// </summary>
		SiteAdmin,
		/// <summary>
		/// A user that is internal and used for various system tasks. It does not actually
		/// log into the system.
		/// </summary>
		SystemAccount = 5,
	}

	/// <summary>
	/// Screen kinds; STANDARD is 0 and PRO is 1.
	/// </summary>
	public enum ScreenTypes
	{
		STANDARD, PRO
	}

	/// <summary>
	/// Actions a trigger can apply; None is the zero value and so the default for an unset field.
	/// </summary>
	public enum TriggerActions
	{
		None,
		Show,
		Hide,
		Script,
		Activate,
		Inactivate,
		Toggle
	}

	/// <summary>
	/// Chooses how a module's visual content is obtained for playback.
	/// </summary>
	public enum PlaybackModes
	{
		/// <summary>
		/// Automatically take live snapshot if the module supports it.
		/// Otherwise, if the resource is durable that fits in the memory use it
		/// directly - otherwise save as local file and use those instead.
		///
		/// Directly = stretch the picture, use directly as background for background modules and image fills
		/// for timeline.
		///
		/// Saved to file = resize, save to jpeg, and then load the jpeg as a directly playback.
		/// </summary>
		Auto,

		/// <summary>
		/// Try live snapshot where any possible or fall back to auto.
		/// </summary>
		Live,

		/// <summary>
		/// Only use images loaded from saved resources.
		/// </summary>
		Snapshots
	}

	/// <summary>
	/// An enumeration of all the current player types supported by Valvavel Core.
	/// </summary>
	/*
	 * NOTE: We should use the PlayerTypes enum from Seldevik.Shared assembly insted of this enum,
	 * searching "this.PlayerTypes =" should provide all places that must be updated
	 */
	[Obsolete("Use the PlayerTypes enum from Seldevik.Shared assembly")]
	public enum PlayerTypes
	{
		/// <summary>
		/// Unknown is the zero value, so an unset player type reads as Unknown rather than a real
		/// player.
		/// </summary>
		Unknown,
		/// <summary>
		/// A native Windows player.
		/// </summary>
		WinPlayer,
		/// <summary>
		/// An adapter that provides support for the Valvavel 8.
		/// </summary>
		Smil,
		/// <summary>
		/// A native player for Samsung devices using Samsung's provided SDK and library
		/// environment.
		/// </summary>
		Samsung,
		/// <summary>
		/// Not implemented.
		/// </summary>
		NetX,
		/// <summary>
		/// Not implemented.
		/// </summary>
		Rss,
		/// <summary>
		/// A native player for Android devices, phones and tablets.
		/// </summary>
		Android,
		/// <summary>
		/// Not implemented.
		/// </summary>
		Sony,
		/// <summary>
		/// Not implemented.
		/// </summary>
		Philips,
		/// <summary>
		/// Helper player for simple "legacy" players that does not have a box-like appearance. Mainly
		/// used for clients, such as a strategically placed HTML media application.
		/// </summary>
		GenericHtml5,
		/// <summary>
		/// Not implemented.
		/// </summary>
		Valvavel3DPlayer,
		/// <summary>
		/// A web player that will render the stream using HTML5
		/// </summary>
		WebPlayer,
		/// <summary>
		/// Values are implicit, so new player types must be appended at the end to keep the numbers
		/// of existing members stable.
		/// </summary>
		LG,
		/// <summary>
		/// A player that is a transformed version of the web player to work as a shared screen capture.
		/// </summary>
		SharedScreen,
		/// <summary>
		/// A player running on ChromeOS.
		/// </summary>
		ChromeOS,
		/// <summary>
		/// BrightSign is the last member; a trailing comma is allowed, and new members go after it.
		/// </summary>
		BrightSign,
	}

	/// <summary>
	/// Whether a scope applies to an identity or to a resource.
	/// </summary>
	public enum ScopeType
	{
		Identity,
		Resource
	}

	/// <summary>
	/// Sliding expiry is extended on use; Absolute expiry is fixed.
	/// </summary>
	public enum TokenExpiration
	{
		Sliding,
		Absolute
	}

	/// <summary>
	/// Whether a token may be used again or is consumed on first use.
	/// </summary>
	public enum TokenUsage
	{
		ReUse,
		OneTimeOnly
	}

	/// <summary>
	/// Whether the subject identifier is global or pairwise (Ppid).
	/// </summary>
	public enum SubjectTypes
	{
		Global,
		Ppid
	}

	/// <summary>
	/// Starts at 1 so that 0 is not a valid task type and an unset value can be detected.
	/// </summary>
	public enum ServerCoreSecondaryTaskTypes
	{
		UpdateAllChannelThumbnails = 1,
		UpdateAllMediaThumbnails,
		UpdateMediaThumbnails,
		UpdateMediaThumbnail,
	}

	/// <summary>
	/// Queued and Running are the only non-terminal states; every later member ends the task.
	/// </summary>
	public enum ServerTaskStatuses
	{
		Queued,
		Running,
		Finished,
		RunFailed,
		Aborted,
		Failed,
		Cancelled,
	}

	/// <summary>
	/// Starts at 1, so a default of 0 matches no task type.
	/// </summary>
	public enum ServerTaskTypes
	{
		Conversion = 1,
		Core,
	}

	/// <summary>
	/// Roles a server can take; ServicePluginType covers only Output and Input.
	/// </summary>
	public enum ServerRoleType
	{
		Output,
		Input,
		Core,
		Converter,
		Publisher,
	}

	/// <summary>
	/// Unknown is last rather than 0, so a default value reads as Supported.
	/// </summary>
	public enum ScreenSupportStatus
	{
		Supported,
		Legacy,
		Unsupported,
		Retired,
		Unknown
	}

	/// <summary>
	/// NA is the zero value and so the default when no feature licence is set.
	/// </summary>
	public enum SiteFeatureLicenseTypes
	{
		NA,
		SHARE,
		INTERBOOKGO,
		YESPLAN,
		LAGETMITT,
		ICAL,
		M365CALENDAR,
		M365SHAREPOINT,
		M365AZUREDEVOPS,
		M365POWERBI,
		AGENTBOX,
		BETA_TESTER,
		VITEC,
		PEPPI,
		DINHYRESVARD

	}

	/// <summary>
	/// Plugin direction, matching the Output and Input members of ServerRoleType.
	/// </summary>
	public enum ServicePluginType
	{
		Output,
		Input
	}

	/// <summary>
	/// Every member has an explicit value, so ids stay stable whatever the declaration order; new
	/// permissions must take an unused number above the current highest, 387.
	/// </summary>
	public enum PermissionTypes
	{
		/// <summary>
		/// PermissionRoot is 0, which is also the default for an unset permission field.
		/// </summary>
		PermissionRoot = 0,
		CalendarPage = 1,
		Booking = 2,
		Booking_Mine = 3,
		Booking_Others = 4,
		Booking_CreateEditDelete = 5,
		Booking_EditDelete_Others = 6,
		Booking_Read = 7,
		Booking_Read_Others = 8,
		Booking_Media = 9,
		Booking_AddLocalFiles = 10,
		Booking_AddUrl = 11,
		Booking_AddRss = 12,
		Booking_AddFromMediaLibrary = 13,
		Booking_Priority = 14,
		Booking_Priority_Low = 15,
		Booking_Priority_Normal = 16,
		Booking_Priority_High = 17,
		Booking_Description = 18,
		StatusPage = 19,
		StatusPage_NotUsed = 20,
		AdminPage = 21,
		AdminPage_PlayersTab = 22,
		AdminPage_ScreensTab = 23,
		AdminPage_FoldersTab = 24,
		AdminPage_ScreenLayoutsTab = 25,
		AdminPage_LayersTab = 26,
		AdminPage_GroupsTab = 27,
		AdminPage_UsersTab = 28,
		AdminPage_MediaServersTab = 29,
		AdminPage_LicensesTab = 30,
		AboutPage = 31,
		UserAccountPage = 32,
		UserAccount_ChangePassword = 33,
		Booking_Log = 34,
		ShowSupportInfo = 35,
		ShowSalesInfo = 36,
		MediaLibraryPage = 37,
		MediaLibrary_AddLocalFiles = 38,
		MediaLibrary_AddUrl = 39,
		MediaLibrary_AddRss = 40,
		AdminPage_SynchronizersTab = 41,
		QuickPublish_Page = 42,
		QuickPublish_Booking = 43,
		QuickPublish_Booking_Media = 44,
		QuickPublish_Booking_AddLocalFiles = 45,
		QuickPublish_Booking_AddUrl = 46,
		QuickPublish_Booking_AddRss = 47,
		QuickPublish_Booking_AddFromMediaLibrary = 48,
		QuickPublish_Booking_QuickPublish = 49,
		QuickPublish_Booking_Settings = 50,
		QuickPublish_Booking_Time = 51,
		QuickPublish_Booking_Priority = 52,
		QuickPublish_Booking_Priority_Low = 53,
		QuickPublish_Booking_Priority_Normal = 54,
		QuickPublish_Booking_Priority_High = 55,
		QuickPublish_Booking_Name = 56,
		QuickPublish_Booking_Recurrence = 57,
		AdminPage_SettingsTab = 58,
		MediaLibrary_ShowPrivateFolderInMediaLibrary = 59,
		MediaLibrary_ShowSharedFolderInMediaLibrary = 60,
		AdminPage_SitesTab = 61,
		Booking_AddVideoStream = 62,
		Booking_AddTemplate = 63,
		Booking_Frequences = 64,
		Booking_Frequences_AddNewFrequences = 65,
		Booking_ChooseScreen = 66,
		Booking_ChooseScreen_SimpleView = 67,
		Booking_ChooseScreen_DetailView = 68,
		Booking_ChooseScreen_TreeView = 69,
		Booking_ChooseScreen_LayerView = 70,
		Booking_Status = 71,
		Booking_Status_Inactive = 72,
		Booking_Status_Published = 73,
		Booking_Status_WaitingForApproval = 74,
		Booking_Status_Template = 75,
		Booking_Tags = 76,
		Booking_Revisions = 77,
		Calendar_AddBooking = 78,
		Calendar_ChooseScreen = 79,
		Calendar_ChooseScreen_SimpleView = 80,
		Calendar_ChooseScreen_DetailView = 81,
		Calendar_ChooseScreen_TreeView = 82,
		Calendar_ChooseScreen_LayerView = 83,
		AdminPage_PlayersTab_UpgradePlayer = 84,
		AdminPage_PlayersTab_RegisterPlayer = 85,
		AdminPage_PlayersTab_WebPlayers = 86,
		AdminPage_PlayersTab_StatisticWidgets = 87,
		AdminPage_PlayersTab_ManagePlayerVersions = 88,
		AdminPage_PlayersTab_AdvancedPlayerSettings = 89,
		AdminPage_ContentTab = 90,
		AdminPage_ContentTab_Bookings = 91,
		AdminPage_ContentTab_Media = 92,
		AdminPage_ContentTab_Triggers = 93,
		AdminPage_ContentTab_TriggerViews = 94,
		AdminPage_DataSourcesTab = 95,
		AdminPage_AdvancedTab = 96,
		AdminPage_AdvancedTab_Status = 97,
		AdminPage_AdvancedTab_Settings = 98,
		Booking_Priority_Urgent = 99,
		HelpPage = 100,
		Booking_Status_Disapproved = 101,
		AdminPage_LicensesTab_Status = 102,
		AdminPage_LicensesTab_AddLicense = 103,
		AdminPage_LicensesTab_LicenseKeys = 104,
		MediaLibrary_CreateHtmlWidget = 105,
		MediaLibrary_AddVideoStream = 106,
		Resource_mediafolder_Create = 107,
		AdminPage_ContentTab_Channels = 108,
		CustomPage = 109,
		ChannelCalendarPage = 110,
		Booking_AddText = 111,
		StatusPage_Restart_Player = 112,
		StatusPage_View_Players = 113,
		StatusPage_Refresh = 114,
		MediaLibrary_ImportFolder = 115,
		ChannelCalendar_AddBooking = 116,
		Dashboard = 117,
		Dashboard_Create = 118,
		Dashboard_Change = 119,
		Resource_media_Edit = 120,
		Resource_media_Edit_EditTemplateContent = 121,
		Resource_media_Edit_EditTemplateFeeds = 122,
		Resource_media_Edit_EditTemplateSourceCode = 123,
		Resource_media_Edit_DownloadFile = 124,
		Resource_media_Delete = 125,
		MediaLibrary_CreateChannel = 126,
		Dashboard_AddPlayer = 127,
		AdminPage_SitesView = 128,
		AdminPage_SitesEdit = 129,
		AdminPage_SitesLicenses = 130,
		Resource_media_View = 131,
		AdminPage_SitesTheme = 132,
		AdminPage_SiteProfile = 133,
		AdminPage_SiteAutomation = 134,
		AdminPage_SiteCriteria = 135,
		AdminPage_SitePolicy = 136,
		Booking_FullScreen = 137,
		Booking_Effect = 138,
		Booking_Effect_Selection = 139,
		Booking_Effect_Settings = 140,
		Apps = 141,
		App_QuickMessage = 142,
		EditHelp = 143,
		Screen_Restart = 144,
		AdminPage_UserProfilesTab = 145,
		AdminPage_PlayerProfileTab = 146,
		AdminPage_TriggersTab = 147,
		AdminPage_FeedsTab = 148,
		AdminPage_EmailTemplates = 149,
		PublishPage = 150,
		PublishPage_FeedsTab = 151,
		Resource_feed_CreateEntry = 152,
		Resource_feed_ViewDetail = 153,
		Resource_feed_Edit = 154,
		Resource_feed_Create = 155,
		/// <summary>
		/// Out of sequence: 229 sits with the other feed permissions, and 155 is followed by 156.
		/// </summary>
		Resource_feed_Delete = 229,
		Resource_screen_View = 156,
		Resources_screen_Restart = 157,
		Resources_screen_Screenshot = 158,
		AdminPage_ScreensTab_ScreenPublish = 159,
		Resources_screen_Register = 160,
		Resource_screen_ViewDetail = 161,
		Resource_screen_Edit = 162,
		Resource_player_View = 163,
		Resource_player_Delete = 164,
		Resource_player_ViewDetail = 165,
		Resource_player_Edit = 166,
		Resource_user_View = 167,
		Resource_user_Delete = 168,
		Resource_user_ViewDetail = 169,
		/// <summary>
		/// The member is kept so value 170 is never reused by another permission.
		/// </summary>
		[Obsolete("Permission was deleted")]
		Resource_user_Create = 170,
		Resource_user_Edit = 171,
		/// <summary>
		/// Value 228 is out of sequence and grouped with the other user permissions.
		/// </summary>
		Resource_user_AssumeUser = 228,
		Resource_userprofile_View = 172,
		Resource_userprofile_Delete = 173,
		Resource_userprofile_ViewDetail = 174,
		Resource_userprofile_Create = 175,
		Resource_userprofile_Edit = 176,
		Resource_group_View = 177,
		Resource_group_Delete = 178,
		Resource_group_ViewDetail = 179,
		Resource_group_Create = 180,
		Resource_group_Edit = 181,
		Resource_screenlayout_View = 182,
		Resource_screenlayout_Delete = 183,
		Resource_screenlayout_ViewDetail = 184,
		Resource_screenlayout_Edit = 185,
		Resource_screenlayout_Create = 186,
		Resource_screenlayout_AddMediaFromMediaLibrary = 187,
		Resource_screenlayout_AddRemoveLayers = 188,
		Resource_screenlayouttheme = 189,
		Resource_screenlayouttheme_View = 190,
		Resource_screenlayouttheme_Delete = 191,
		Resource_screenlayouttheme_ViewDetail = 192,
		Resource_screenlayouttheme_Edit = 193,
		Resource_screenlayouttheme_Create = 194,
		Resource_trigger_View = 195,
		Resource_trigger_Delete = 196,
		Resource_trigger_ViewDetail = 197,
		Resource_trigger_Edit = 198,
		Resource_trigger_Create = 199,
		Resource_layer_View = 200,
		Resource_layer_Delete = 201,
		Resource_layer_ViewDetail = 202,
		Resource_layer_Edit = 203,
		Resource_layer_Create = 204,
		Resource_sitetheme_View = 205,
		Resource_sitetheme_Delete = 206,
		Resource_sitetheme_ViewDetail = 207,
		Resource_sitetheme_Edit = 208,
		Resource_sitetheme_Create = 209,
		Resource_siteprofile_View = 210,
		Resource_siteprofile_Delete = 211,
		Resource_siteprofile_ViewDetail = 212,
		Resource_siteprofile_Edit = 213,
		Resource_siteprofile_Create = 214,
		Resource_service_View = 215,
		Resource_service_Delete = 216,
		Resource_service_Restart = 217,
		Resource_service_ViewDetail = 218,
		Resource_service_Edit = 219,
		Resource_service_Create = 220,
		Resource_datasource_View = 221,
		Resource_datasource_Delete = 222,
		Resource_datasource_ViewDetail = 223,
		Resource_datasource_Edit = 224,
		Resource_datasource_Create = 225,
		Resources_player_Screenshot = 226,
		Resources_player_Restart = 227,
		/// <summary>
		/// Values 228 and 229 were used above, so numbering continues at 230.
		/// </summary>
		Resources_screen_GridView = 230,
		Resources_screen_ListView = 231,
		Resources_screen_CalendarView = 232,
		Resource_userprofile_Export = 233,
		Booking_AddNewBooking = 234,
		Resource_sitetheme_Export = 235,
		Resource_screenlayout_Export = 236,
		Resource_screenlayouttheme_Export = 237,
		Resource_playerprofile_Export = 238,
		Resource_siteprofile_Export = 239,
		Resource_playerprofile_View = 240,
		Resource_playerprofile_ViewDetail = 241,
		Resource_playerprofile_Create = 242,
		Resource_playerprofile_Edit = 243,
		Resource_playerprofile_Delete = 244,
		Resource_datasource_SyncNow = 245,
		Resource_screen_Delete = 246,
		DevelopmentPage = 247,
		DevelopmentPage_Widget = 248,
		DevelopmentPage_Api = 249,
		DevelopmentPage_Apps = 250,
		PublishPage_PublisherTab = 251,
		Resource_site_View = 252,
		Resource_site_Delete = 253,
		Resource_site_ViewDetail = 254,
		Resource_site_Create = 255,
		Resource_site_Edit = 256,
		Resource_servicerole_View = 257,
		Resource_servicerole_Delete = 258,
		Resource_servicerole_ViewDetail = 259,
		Resource_servicerole_Edit = 260,
		Resource_emailtemplate_View = 261,
		Resource_emailtemplate_Delete = 262,
		Resource_emailtemplate_ViewDetail = 263,
		Resource_emailtemplate_Edit = 264,
		Resource_emailtemplate_Create = 265,
		Resource_feed_View = 266,
		Resource_mediafolder_Edit = 267,
		Resource_mediafolder_ViewDetail = 268,
		Resource_mediafolder_View = 269,
		Resource_mediafolder_Delete = 270,
		Resource_playerversion_View = 271,
		Resource_playerversion_Delete = 272,
		Resource_playerversion_ViewDetail = 273,
		Resource_playerversion_Edit = 274,
		AdminPage_ServiceVersions = 275,
		Resource_serviceversion_View = 276,
		Resource_serviceversion_Delete = 277,
		Resource_serviceversion_ViewDetail = 278,
		Resource_serviceversion_Edit = 279,
		Resource_Service_Upgrade = 280,
		Resource_Player_Package_Upgrade = 281,
		Resource_emailtemplate_Export = 282,
		Resource_screenfolder_Edit = 283,
		Resource_screenfolder_Create = 284,
		Resource_screenfolder_View = 285,
		Resource_screenfolder_Delete = 286,
		Resource_layer_Export = 287,
		Resource_channel_View = 288,
		Resource_channel_Delete = 289,
		Resource_channel_ViewDetail = 290,
		Resource_channel_Edit = 291,
		Resource_channel_Create = 292,
		Resource_channel_Export = 293,
		Resource_work = 294,
		Resource_work_View = 295,
		Resource_work_Delete = 296,
		Resource_work_ViewDetail = 297,
		Resource_work_Edit = 298,
		Resource_advanced = 299,
		Resource_advanced_debug = 300,
		Resource_webplayer_View = 301,
		Resource_webplayer_Delete = 302,
		Resource_webplayer_ViewDetail = 303,
		Resource_webplayer_Create = 304,
		Resource_webplayer_Edit = 305,
		Booking_Frequences_EditFrequences = 306,
		Resource_serviceplugin_Create = 307,
		Resource_serviceplugin_Edit = 308,
		Resource_serviceplugin_Delete = 309,
		Resource_devapp_View = 310,
		Resource_devapp_Delete = 311,
		Resource_devapp_ViewDetail = 312,
		Resource_devapp_Edit = 313,
		Resource_devapp_Create = 314,
		Resource_player_Debug = 315,
		Resource_player_LiveView = 316,
		Resource_publish_trigger = 317,
		Resource_devapp = 318,
		Resource_tag_View = 319,
		Resource_tag_Delete = 320,
		Resource_tag_ViewDetail = 321,
		Resource_tag_Edit = 322,
		Resource_tag_Create = 323,
		Resource_group_ImportADGroups = 324,
		Resource_tagfilter_View = 325,
		Resource_tagfilter_Delete = 326,
		Resource_tagfilter_ViewDetail = 327,
		Resource_tagfilter_Edit = 328,
		Resource_tagfilter_Create = 329,
		Booking_ChooseScreen_TagView = 330,
		Resource_screen_Export = 331,
		MediaLibrary_CreateTemplate = 332,
		Template_Unlock = 333,
		Resource_mediafolder_Export = 334,
		Resource_media_ViewDetail = 335,
		Resource_media_Validity = 336,
		Resource_media_Statistic = 337,
		Resource_screen_Preview = 338,
		Resource_advanced_log = 339,
		AdminPage_Reports = 340,
		AdminPage_LicensesTab_LicensePortal = 341,
		Dashboard_View = 342,
		Dashboard_ProductFeedback = 343,
		Resource_screen_Share = 344,
		AdminPage_SystemSettings = 345,
		Resource_serviceversion_Create = 346,
		Resource_playerversion_Create = 347,
		Resource_userInvitation_Create = 348,
		Resource_userInvitation_Delete = 349,
		Resource_templatetheme_View = 350,
		Resource_templatetheme_Delete = 351,
		Resource_templatetheme_ViewDetail = 352,
		Resource_templatetheme_Edit = 353,
		Resource_templatetheme_Create = 354,
		Resource_templatedatasource_View = 355,
		Resource_templatedatasource_Delete = 356,
		Resource_templatedatasource_ViewDetail = 357,
		Resource_templatedatasource_Edit = 358,
		Resource_templatedatasource_Create = 359,
		Booking_Status_Draft = 360,
		MediaLibrary_CreateSmartMedia = 361,
		Template_AdvancedEdit = 362,
		Resource_templatetheme_SetAsDefault = 363,
		Resources_screen_ViewDownloadStatus = 364,
		Marketplace_View = 365,
		Marketplace_Buy = 366,
		MediaLibrary_UploadEmmiFiles = 367,
		MediaLibrary_UploadPexelsFiles = 368,
		Resource_screen_ListView = 369,
		Resource_screen_TreeView = 370,
		Resource_screen_MapView = 371,
		Template_Category_Manage = 372,
		Booking_OverrideScreenActiveTime = 373,
		MediaLibrary_UploadOneDriveFiles = 374,
		MediaLibrary_UploadGoogleDriveFiles = 375,
		Resources_screen_PreRegister = 376,
		Resources_screen_BatchRegister = 377,
		Resource_globalstate_View = 378,
		Resource_globalstate_ViewDetail = 379,
		Resource_globalstate_Create = 380,
		Resource_globalstate_Edit = 381,
		Resource_globalstate_Delete = 382,
		MediaLibrary_UploadMediaflowFiles = 383,
		Resource_screen_ScreenLayout = 384,
		Template_TimelineAnimations = 385,
		Resource_screen_ScreenHealth = 386,
		/// <summary>
		/// The highest id in use is 387; the next new permission should use 388.
		/// </summary>
		AdminPage_CloudSync = 387,
	}
}
