/*
 * Maps readable names to one-character strings, each a code point from U+E900 to U+EA6F in the
 * Unicode Private Use Area, apart from a single plain space. Such a string shows the named icon
 * only when drawn with a font that puts a glyph at that code point; in other fonts the character
 * has no agreed meaning. Entries run roughly by name rather than by code point. The block at the
 * end gives second names to existing code points, each as its own literal.
 */
namespace GarraLia.Common.Themes
{
    /// <summary>
    /// Every member is a public const string, so C# copies each literal into every assembly that
    /// uses it at compile time; a changed value reaches an already built caller only after that
    /// caller is recompiled. Each value is a single UTF-16 code unit, so Activity.Length is 1 and
    /// Activity[0] is the char U+E900.
    /// </summary>
    public static class FontSymbols
    {
        /// <summary>
        /// Activity holds the lowest code point in the class, U+E900; the highest, U+EA6F, belongs
        /// to LocalStorage further down. Both ends lie inside the Private Use Area U+E000 to
        /// U+F8FF, so no standard Unicode character shares these values.
        /// </summary>
        public const string Activity = "\uE900";
        /// <summary>
        /// Name order breaks code point order here: Add is U+E901, AddCircle U+E902 and
        /// AddCircleReverse U+E903, yet the Reverse entry comes first. The next free code point
        /// therefore cannot be read from the last line of a group.
        /// </summary>
        public const string AddCircleReverse = "\uE903";
        public const string AddCircle = "\uE902";
        public const string Add = "\uE901";
        public const string AddressBook = "\uE905";
        public const string Address = "\uE904";
        public const string Alarm = "\uE906";
        public const string AlertCircleReverse = "\uE908";
        public const string AlertCircle = "\uE907";
        public const string AllSelection = "\uE909";

        /// <summary>
        /// The Annotation names do not occupy one run: AnnotationCircleReverse is U+EA3E, the
        /// others lie between U+EA4E and U+EA65, and AnnotationBubbleMarker at U+EA65 sits well
        /// apart from AnnotationBubble at U+EA4F.
        /// </summary>
        public const string AnnotationArrow = "\uEA4E";
        public const string AnnotationBubbleMarker = "\uEA65";
        public const string AnnotationBubble = "\uEA4F";
        public const string AnnotationCallout = "\uEA50";
        public const string AnnotationCircleReverse = "\uEA3E";
        public const string AnnotationEllipse = "\uEA51";
        public const string AnnotationLine = "\uEA52";
        public const string AnnotationPolygon = "\uEA53";
        public const string AnnotationPrintAnnot = "\uEA5C";
        public const string AnnotationRectangle = "\uEA54";
        public const string AnnotationTextStrikeout = "\uEA55";
        public const string AnnotationTextUnderline = "\uEA56";

        /// <summary>
        /// Plain name order resumes here while code points jump between ranges, as with
        /// Applications at U+EA04 next to ArchiveCorner at U+E90B, so neighbours in this file need
        /// not be neighbours in the font.
        /// </summary>
        public const string Applications = "\uEA04";
        public const string ArchiveCorner = "\uE90B";
        public const string Archive = "\uE90A";
        public const string Attachment = "\uE90C";
        public const string Audio = "\uEA24";
        public const string BackupArrow = "\uEA68";
        public const string Boardbook = "\uE90D";
        public const string Bookmark = "\uEA48";
        /// <summary>
        /// Briefcase and its Add and Delete forms fill the unbroken run U+E90E to U+E912, while
        /// BriefcaseForbidden at U+EA33 lies outside it.
        /// </summary>
        public const string BriefcaseAddCircleReverse = "\uE910";
        public const string BriefcaseAdd = "\uE90F";
        public const string BriefcaseDeleteCircleReverse = "\uE912";
        public const string BriefcaseDelete = "\uE911";
        public const string BriefcaseForbidden = "\uEA33";
        public const string Briefcase = "\uE90E";
        public const string Calculator = "\uE913";
        public const string Calendar = "\uE914";
        public const string Camera = "\uE915";
        public const string Cart = "\uE916";
        public const string CertificateElectronicComplexCircleReverse = "\uE918";
        public const string CertificateElectronicComplexDelete = "\uE919";
        public const string CertificateElectronicComplex = "\uE917";
        public const string CertificateElectronicSimpleCircleReverse = "\uE91B";
        public const string CertificateElectronicSimple = "\uE91A";
        public const string Certificate = "\uEA3A";
        public const string Chart = "\uE91C";
        public const string ChatCircle = "\uE91E";
        public const string ChatConversation = "\uE91F";
        public const string ChatCreate = "\uE920";
        public const string Chat = "\uE91D";
        /// <summary>
        /// Check shares U+E921 with the Tick alias at the end of the class. Tick repeats the
        /// literal rather than referring to Check, so changing only one of them leaves the other on
        /// the old glyph.
        /// </summary>
        public const string Check = "\uE921";
        public const string CheckboxReverse = "\uE922";
        public const string CheckedSave = "\uE923";
        public const string Chrono = "\uE924";
        public const string CircleReverse = "\uE926";
        public const string Circle = "\uE925";
        public const string ClipboardCheck = "\uE927";
        public const string ClipboardParameters = "\uEA69";
        public const string ClipboardQuestion = "\uE928";
        public const string ClipboardReport = "\uE929";
        public const string ClosePanel = "\uE92B";
        public const string Close = "\uE92A";
        /// <summary>
        /// CloudDownloadUpload and the TransferCentre alias both hold U+E92E as separate literals,
        /// so the two stay equal only if both are edited together.
        /// </summary>
        public const string CloudDownloadUpload = "\uE92E";
        public const string CloudDownload = "\uE92D";
        public const string CloudOnlineSave = "\uE92F";
        public const string CloudSynchronize = "\uEA6A";
        public const string CloudUpload = "\uE930";
        public const string Cloud = "\uE92C";
        public const string Collapse = "\uEA26";
        public const string Comment = "\uE931";
        public const string Company = "\uE932";
        public const string Controls = "\uEA2E";
        public const string Court = "\uE933";
        public const string Crop = "\uEA2D";
        public const string Dashboard = "\uE934";
        public const string DeleteCircleReverse = "\uE936";
        public const string DeleteCircle = "\uE935";
        public const string Detach = "\uE937";
        public const string DeviceComputerSynchronize = "\uEA6B";
        public const string DeviceComputer = "\uE938";
        public const string DeviceSmartphone = "\uE93A";
        public const string DeviceTablet = "\uE93B";
        /// <summary>
        /// Devices is listed after the DeviceTablet entry, yet its U+E939 falls between
        /// DeviceComputer at U+E938 and DeviceSmartphone at U+E93A.
        /// </summary>
        public const string Devices = "\uE939";
        public const string Discount = "\uE93C";
        public const string Dislike = "\uE93D";
        public const string DownloadBlocked = "\uE93F";
        public const string DownloadCircleReverse = "\uE941";
        public const string DownloadCircle = "\uE940";
        public const string DownloadLocked = "\uE942";
        public const string Download = "\uE93E";
        public const string DraftRectangleCorner = "\uE944";
        public const string Draft = "\uE943";
        /// <summary>
        /// The Copy alias below repeats this U+E945 as its own literal.
        /// </summary>
        public const string Duplicate = "\uE945";
        /// <summary>
        /// EditCircleReverse is U+EA14, far from EditCircle at U+E947. A Reverse form is therefore
        /// not always one point above its plain form, as it is for AlertCircle U+E907 and
        /// AlertCircleReverse U+E908.
        /// </summary>
        public const string EditCircleReverse = "\uEA14";
        public const string EditCircle = "\uE947";
        public const string Edit = "\uE946";
        public const string EditionColor = "\uE948";
        public const string EditionDrawLine = "\uE949";
        public const string EditionDrawShapeSquare = "\uE94A";
        public const string EditionDrawStrokeWidth = "\uE94B";
        public const string EditionEraser = "\uE94C";
        public const string EditionFontCharacter = "\uEA64";
        public const string EditionFontSize = "\uEA5E";
        public const string EditionListBullet = "\uE94D";
        public const string EditionListNumber = "\uE94E";
        public const string EditionMarker = "\uE94F";
        public const string EditionMove = "\uE950";
        public const string EditionOpacity = "\uEA5F";
        public const string EditionPaint = "\uEA60";
        public const string EditionStroke = "\uEA61";
        public const string EditionTextAlignCenter = "\uE952";
        public const string EditionTextAlignLeft = "\uE953";
        public const string EditionTextAlignRight = "\uE954";
        public const string EditionTextBigger = "\uE955";
        public const string EditionTextBold = "\uE956";
        public const string EditionTextItalic = "\uE957";
        public const string EditionTextSmaller = "\uE958";
        public const string EditionTextUnderline = "\uE959";
        public const string EditionText = "\uE951";
        public const string EmailCircle = "\uE95B";
        public const string Email = "\uE95A";
        public const string Enter = "\uE95C";
        public const string Equalizer = "\uE95D";
        public const string Expand = "\uEA2B";
        public const string Favorite = "\uE95E";
        public const string FileOpenOffice = "\uEA63";
        public const string FilesLocation = "\uE95F";
        public const string FilesTransfer = "\uE960";
        public const string FilterCircle = "\uE962";
        public const string Filter = "\uE961";
        public const string FinishedCorner = "\uE964";
        public const string Finished = "\uE963";
        public const string FitPage = "\uEA49";
        public const string FitWidth = "\uEA4A";
        public const string FolderCloud = "\uE966";
        /// <summary>
        /// The SharingCollaborative alias below repeats this U+E967 as an independent literal.
        /// </summary>
        public const string FolderCollaboration = "\uE967";
        public const string FolderConfidential = "\uE968";
        public const string FolderCreate = "\uEA06";
        public const string FolderDropbox = "\uEA09";
        public const string FolderFavoriteSharing = "\uE969";
        public const string FolderShortcut = "\uEA5D";
        public const string FolderSync = "\uE96A";
        public const string Folder = "\uE965";
        public const string Forbidden = "\uE96B";
        public const string Fullscreen = "\uEA07";
        public const string GroupUserCircle = "\uE96D";
        public const string HelpCircleReverse = "\uE96E";
        public const string Home = "\uEA20";
        public const string InboxIncoming = "\uE970";
        public const string InboxOutgoing = "\uE971";
        public const string Inbox = "\uE96F";
        public const string IndicatorCornerTopRight = "\uE972";
        public const string IndicatorNewCornerTopRight = "\uEA3B";
        public const string InformationCircleReverse = "\uE974";
        public const string InformationCircle = "\uE973";
        public const string Innovation = "\uE975";
        public const string Installer = "\uE976";
        public const string Interconnected = "\uE977";
        public const string InvitationToTender = "\uE979";
        public const string Invitation = "\uE978";
        public const string Key = "\uEA66";
        public const string Leave = "\uE97A";
        public const string Library = "\uE97B";
        public const string Like = "\uE97C";
        public const string Link = "\uE97D";
        public const string ListLine = "\uE97E";
        public const string ListTile = "\uE97F";
        public const string Loading = "\uE980";
        public const string LocalStorage = "\uEA6F";
        public const string Localization = "\uE981";
        public const string Locked = "\uE982";
        public const string LogoutCircle = "\uE984";
        public const string Logout = "\uE983";
        public const string MailAddressCircle = "\uEA21";
        public const string MailAddress = "\uEA22";
        public const string Meeting = "\uE985";
        public const string Move = "\uE986";
        public const string Movie = "\uE987";
        /// <summary>
        /// The Full arrow forms take U+EA34 to U+EA37 in the order down, left, right, up, while the
        /// outline arrows use U+E988 to U+E98C in the same order, with UpDown last.
        /// </summary>
        public const string NavArrowDownFull = "\uEA34";
        public const string NavArrowDown = "\uE988";
        public const string NavArrowLeftFull = "\uEA35";
        public const string NavArrowLeft = "\uE989";
        public const string NavArrowRightFull = "\uEA36";
        public const string NavArrowRight = "\uE98A";
        public const string NavArrowUpDown = "\uE98C";
        public const string NavArrowUpFull = "\uEA37";
        public const string NavArrowUp = "\uE98B";
        public const string NavBurgerMenu = "\uE98D";
        public const string NavDownCircleReverse = "\uE990";
        public const string NavDownCircle = "\uE98F";
        public const string NavDownSmall = "\uEA67";
        /// <summary>
        /// NavDown at U+E96C lies among the F and G names, between Forbidden at U+E96B and
        /// GroupUserCircle at U+E96D. The ExpandDown alias repeats the same literal.
        /// </summary>
        public const string NavDown = "\uE96C";
        public const string NavKebabMenuHorizontalCircle = "\uE994";
        public const string NavKebabMenuHorizontal = "\uE993";
        /// <summary>
        /// The Manage alias below holds this same U+E995 as a separate literal.
        /// </summary>
        public const string NavKebabMenuVertical = "\uE995";
        public const string NavMediaMenu = "\uEA25";
        /// <summary>
        /// The ExpandRight alias below repeats this U+E98E as a separate literal.
        /// </summary>
        public const string NavNext = "\uE98E";
        public const string NavPrevCircle = "\uE998";
        /// <summary>
        /// The CollapseLeft alias below repeats this U+E996 as a separate literal.
        /// </summary>
        public const string NavPrev = "\uE996";
        public const string NavUpCircleReverse = "\uE99B";
        public const string NavUpCircle = "\uE99A";
        /// <summary>
        /// The CollapseUp alias below repeats this U+E997 as a separate literal.
        /// </summary>
        public const string NavUp = "\uE997";
        public const string NavigatorExecution = "\uEA6E";
        public const string NavigatorLocked = "\uE992";
        public const string Navigator = "\uE991";
        public const string Notification = "\uE99C";
        /// <summary>
        /// The ExternalLink alias below repeats this U+EA23 as a separate literal.
        /// </summary>
        public const string OpenWith = "\uEA23";
        public const string Organizer = "\uEA3C";
        public const string PageContinuous = "\uEA4B";
        public const string PageCoverFacing = "\uEA57";
        public const string PageFacing = "\uEA58";
        public const string PageNightMode = "\uEA62";
        public const string PageRotateLeft = "\uEA59";
        public const string PageRotateRight = "\uEA5A";
        public const string PageSingle = "\uEA5B";
        public const string PagesOverview = "\uE99D";
        public const string Password = "\uE99E";
        public const string PhoneNumber = "\uE99F";
        public const string PhoneTextMessage = "\uE9A0";
        public const string Pictures = "\uE9A1";
        public const string PlayerBackwardCircle = "\uE9A2";
        public const string PlayerForwardCircle = "\uE9A3";
        public const string PlayerNextCircle = "\uE9A5";
        public const string PlayerNext = "\uE9A4";
        public const string PlayerPauseCircleReverse = "\uE9A8";
        public const string PlayerPauseCircle = "\uE9A7";
        public const string PlayerPause = "\uE9A6";
        /// <summary>
        /// This player entry's U+E999 sits among the Nav code points, between NavPrevCircle at
        /// U+E998 and NavUpCircle at U+E99A. It is also the value the NavNextCircleReverse alias
        /// repeats.
        /// </summary>
        public const string PlayerPlayCircleReverse = "\uE999";
        public const string PlayerPlayCircle = "\uE9AA";
        /// <summary>
        /// The NavPrevCircleReverse alias below repeats this U+E9AB as a separate literal.
        /// </summary>
        public const string PlayerPlayReverseCircleReverse = "\uE9AB";
        public const string PlayerPlay = "\uE9A9";
        /// <summary>
        /// The NavBackwardCircle alias below repeats this U+E9AC as a separate literal.
        /// </summary>
        public const string PlayerPrevCircle = "\uE9AC";
        public const string PlayerPrev = "\uE9AD";
        public const string PlayerStopCircle = "\uE9B0";
        public const string PlayerStop = "\uE9AF";
        public const string Point = "\uE9B1";
        public const string Presentation = "\uE9B2";
        public const string PreviewBrokenFlash = "\uEA38";
        public const string PreviewBroken = "\uE9B3";
        public const string PreviewWaiting = "\uE9B4";
        public const string PrintCircleReverse = "\uEA1D";
        public const string Print = "\uE9B5";
        /// <summary>
        /// The Product names are not in name order, and their code points are spread from U+E9AE to
        /// U+EA2A between other groups. The free points cannot be found by looking at this group
        /// alone.
        /// </summary>
        public const string ProductRalneFen = "\uE9B6";
        public const string ProductGarrotia = "\uE9B9";
        public const string ProductAirbuild = "\uEA0A";
        public const string ProductArchive = "\uEA0B";
        public const string ProductBackup = "\uE9B7";
        public const string ProductBoardnox = "\uE9B8";
        public const string ProductCertidate = "\uEA0C";
        public const string ProductCertipki = "\uEA0D";
        public const string ProductCertsign = "\uEA0E";
        public const string ProductClipeos = "\uEA0F";
        public const string ProductDilroom = "\uEA10";
        public const string ProductEasydriveCircleReverse = "\uEA27";
        public const string ProductEasytransferCircleReverse = "\uE9BE";
        public const string ProductFallback = "\uEA11";
        /// <summary>
        /// This entry's U+E9AE falls inside the player run, between PlayerPrev at U+E9AD and
        /// PlayerStop at U+E9AF.
        /// </summary>
        public const string ProductIextranet = "\uE9AE";
        public const string ProductLotusPluginCircleReverse = "\uEA28";
        public const string ProductMediawaz = "\uEA12";
        public const string ProductOmnikles = "\uEA13";
        public const string ProductRaltezo = "\uEA1C";
        public const string ProductOutlookPluginCircleReverse = "\uEA29";
        public const string ProductPostfiles = "\uEA15";
        public const string ProductSmartbrowser = "\uEA16";
        public const string ProductSync = "\uE9BA";
        public const string ProductTeletransmission = "\uEA17";
        public const string ProductTomorrow = "\uEA18";
        public const string ProductValidation = "\uE9BB";
        public const string ProductVirtualbrowser = "\uEA19";
        public const string ProductVision = "\uE9BC";
        public const string ProductWebsynchroCircleReverse = "\uEA2A";
        public const string ProductWebsynchro = "\uE9BD";
        public const string ProgressCircleReverse = "\uE9C0";
        public const string Progress = "\uE9BF";
        public const string QrCode = "\uEA1A";
        public const string RefreshCircle = "\uE9C2";
        public const string Refresh = "\uE9C1";
        public const string RemoveCircleReverse = "\uEA05";
        public const string RemoveCircle = "\uEA03";
        public const string RenameCircle = "\uE9C4";
        public const string Rename = "\uE9C3";
        public const string Reset = "\uE9C5";
        public const string RestoreArrow = "\uEA6C";
        public const string Restore = "\uE9C6";
        public const string RgsOneStar = "\uE9C7";
        public const string RgsTwoStars = "\uE9C8";
        public const string RightManager = "\uE9C9";
        public const string SafeSave = "\uE9CA";
        /// <summary>
        /// This entry is listed before SaveCircle and Save, though its U+E9CC falls between Save at
        /// U+E9CB and SaveCircle at U+E9CD.
        /// </summary>
        public const string SaveGarrotia = "\uE9CC";
        public const string SaveCircle = "\uE9CD";
        public const string Save = "\uE9CB";
        public const string SearchCircleReverse = "\uEA3D";
        public const string Search = "\uE9CE";
        public const string Security = "\uE9CF";
        public const string SelectionCursor = "\uEA4C";
        public const string SelectionModeCircleReverse = "\uE9D2";
        public const string SelectionMode = "\uE9D1";
        public const string Selection = "\uE9D0";
        public const string Send = "\uE9D3";
        public const string Server = "\uE9D4";
        public const string SettingsRemote = "\uE9D6";
        public const string Settings = "\uE9D5";
        public const string SharingCircleReverse = "\uEA1E";
        public const string SharingCircle = "\uE9D8";
        public const string SharingDropBox = "\uE9D9";
        public const string SharingFile = "\uE9DA";
        public const string SharingLink = "\uEA08";
        public const string SharingReadOnlyFile = "\uE9DB";
        public const string Sharing = "\uE9D7";
        public const string Signature = "\uE9DC";
        public const string SitemapReverse = "\uE9DE";
        public const string Sitemap = "\uE9DD";
        public const string SortAscending = "\uEA47";
        public const string SortDescending = "\uEA39";
        public const string Sorting = "\uEA2F";
        /// <summary>
        /// Space is the one value outside the private-use range. It is an ordinary U+0020, drawn as
        /// a space in any font, and can be concatenated with a symbol string like any other string.
        /// </summary>
        public const string Space = " ";
        public const string StatusTemporary = "\uE9DF";
        public const string StorageSynchronize = "\uEA6D";
        public const string Storage = "\uE9E0";
        /// <summary>
        /// Each Synchronization Reverse form sits five points above its plain form: Pause goes from
        /// U+EA3F to U+EA44, Play from U+EA40 to U+EA45 and Stop from U+EA41 to U+EA46.
        /// </summary>
        public const string SynchronizationPauseCircleReverse = "\uEA44";
        public const string SynchronizationPause = "\uEA3F";
        public const string SynchronizationPlayCircleReverse = "\uEA45";
        public const string SynchronizationPlay = "\uEA40";
        public const string SynchronizationStopCircleReverse = "\uEA46";
        public const string SynchronizationStop = "\uEA41";
        public const string Synchronization = "\uE9E1";
        public const string Tag = "\uE9E2";
        public const string Thumbnail = "\uEA4D";
        public const string Time = "\uE9E3";
        public const string TocCircleReverse = "\uE9E6";
        public const string TocCircle = "\uE9E5";
        public const string Toc = "\uE9E4";
        public const string Tools = "\uE9E7";
        public const string TrashCircleReverse = "\uEA1F";
        public const string TrashCircle = "\uE9E9";
        public const string TrashCorner = "\uE9EA";
        public const string Trash = "\uE9E8";
        public const string TreeViewCircle = "\uE9EB";
        public const string Unlocked = "\uE9EC";
        public const string Upload = "\uE9ED";
        public const string UserAdministratorCircle = "\uE9EF";
        public const string UserCircle = "\uE9F0";
        public const string UserClientCircle = "\uE9F1";
        public const string UserGroup = "\uE9F2";
        public const string UserSalespersonCircle = "\uE9F3";
        public const string User = "\uE9EE";
        public const string UsersPanelCircle = "\uE9F4";
        public const string ValidateCheckboxCircleReverse = "\uE9F6";
        public const string ValidateCheckbox = "\uE9F5";
        public const string ValidateCircleReverse = "\uE9F8";
        public const string ValidateCircle = "\uE9F7";
        public const string Versioning = "\uE9F9";
        public const string Video = "\uEA2C";
        public const string ViewCircleReverse = "\uE9FC";
        public const string ViewCircle = "\uE9FB";
        public const string ViewOff = "\uEA42";
        public const string View = "\uE9FA";
        public const string Virus = "\uEA30";
        public const string VolumeOff = "\uEA31";
        public const string VolumeOn = "\uEA32";
        public const string Vote = "\uE9FD";
        public const string WarningCornerReverse = "\uE9FE";
        public const string WarningReverse = "\uE9FF";
        public const string WindowMaximize = "\uEA00";
        public const string WindowMinimize = "\uEA01";
        public const string WindowReduce = "\uEA02";
        public const string WorldOff = "\uEA43";
        /// <summary>
        /// World is the last named icon before the aliases. Its U+EA1B is repeated by Internet
        /// below as a separate literal, so editing one leaves the other unchanged.
        /// </summary>
        public const string World = "\uEA1B";

        /// <summary>
        /// Same as Check
        /// </summary>
        public const string Tick = "\uE921";
        /// <summary>
        /// Same as CloudDownloadUpload
        /// </summary>
        public const string TransferCentre = "\uE92E";
        /// <summary>
        /// Same as NavDown
        /// </summary>
        public const string ExpandDown = "\uE96C";
        /// <summary>
        /// Same as NavNext
        /// </summary>
        public const string ExpandRight = "\uE98E";
        /// <summary>
        /// Same as NavPrev
        /// </summary>
        public const string CollapseLeft = "\uE996";

        /// <summary>
        /// Same as NavUp
        /// </summary>
        public const string CollapseUp = "\uE997";
        /// <summary>
        /// Same as PlayerPlayCircleReverse
        /// </summary>
        public const string NavNextCircleReverse = "\uE999";
        /// <summary>
        /// Same as PlayerPlayReverseCircleReverse
        /// </summary>
        public const string NavPrevCircleReverse = "\uE9AB";
        /// <summary>
        /// Same as PlayerPrevCircle
        /// </summary>
        public const string NavBackwardCircle = "\uE9AC";
        /// <summary>
        /// Same as World
        /// </summary>
        public const string Internet = "\uEA1B";
        /// <summary>
        /// Same as FolderCollaboration
        /// </summary>
        public const string SharingCollaborative = "\uE967";
        /// <summary>
        /// Same as OpenWith
        /// </summary>
        public const string ExternalLink = "\uEA23";
        /// <summary>
        /// Same as Duplicate
        /// </summary>
        public const string Copy = "\uE945";

        /// <summary>
        /// Same as NavKebabMenuVertical
        /// </summary>
        public const string Manage = "\uE995";
    }
}
