namespace AlleRel.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AlleRel.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static global::System.Drawing.Bitmap GetBitmap(string name)
        {
            object obj = ResourceManager.GetObject(name, resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }

        internal static global::System.Drawing.Bitmap About48 { get { return GetBitmap("About48"); } }
        internal static global::System.Drawing.Bitmap Books48 { get { return GetBitmap("Books48"); } }
        internal static global::System.Drawing.Bitmap ButtonBG01 { get { return GetBitmap("ButtonBG01"); } }
        internal static global::System.Drawing.Bitmap ButtonBG02 { get { return GetBitmap("ButtonBG02"); } }
        internal static global::System.Drawing.Bitmap Close48 { get { return GetBitmap("Close48"); } }
        internal static global::System.Drawing.Bitmap Closed { get { return GetBitmap("Closed"); } }
        internal static global::System.Drawing.Bitmap DefaultImg { get { return GetBitmap("DefaultImg"); } }
        internal static global::System.Drawing.Bitmap ExitConfirm72 { get { return GetBitmap("ExitConfirm72"); } }
        internal static global::System.Drawing.Bitmap FooterBG { get { return GetBitmap("FooterBG"); } }
        internal static global::System.Drawing.Bitmap Glasses48 { get { return GetBitmap("Glasses48"); } }
        internal static global::System.Drawing.Bitmap GoBack72 { get { return GetBitmap("GoBack72"); } }
        internal static global::System.Drawing.Bitmap green_32 { get { return GetBitmap("green_32"); } }
        internal static global::System.Drawing.Bitmap HeaderBG { get { return GetBitmap("HeaderBG"); } }
        internal static global::System.Drawing.Bitmap help { get { return GetBitmap("help"); } }
        internal static global::System.Drawing.Bitmap Help48 { get { return GetBitmap("Help48"); } }
        internal static global::System.Drawing.Bitmap home48 { get { return GetBitmap("home48"); } }
        internal static global::System.Drawing.Bitmap ImageBackGround { get { return GetBitmap("ImageBackGround"); } }
        internal static global::System.Drawing.Bitmap IMS48 { get { return GetBitmap("IMS48"); } }
        internal static global::System.Drawing.Bitmap InitImage { get { return GetBitmap("InitImage"); } }
        internal static global::System.Drawing.Bitmap Listening48 { get { return GetBitmap("Listening48"); } }
        internal static global::System.Drawing.Bitmap LogoMain { get { return GetBitmap("LogoMain"); } }

        internal static global::System.Drawing.Icon MainIcon
        {
            get
            {
                object obj = ResourceManager.GetObject("MainIcon", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Message48 { get { return GetBitmap("Message48"); } }
        internal static global::System.Drawing.Bitmap NavBarBG01 { get { return GetBitmap("NavBarBG01"); } }
        internal static global::System.Drawing.Bitmap NavBarBG02 { get { return GetBitmap("NavBarBG02"); } }
        internal static global::System.Drawing.Bitmap NavBtnBG { get { return GetBitmap("NavBtnBG"); } }
        internal static global::System.Drawing.Bitmap NewFile48 { get { return GetBitmap("NewFile48"); } }
        internal static global::System.Drawing.Bitmap Open48 { get { return GetBitmap("Open48"); } }
        internal static global::System.Drawing.Bitmap red_32 { get { return GetBitmap("red_32"); } }
        internal static global::System.Drawing.Bitmap Save48 { get { return GetBitmap("Save48"); } }
        internal static global::System.Drawing.Bitmap SaveFile48 { get { return GetBitmap("SaveFile48"); } }
        internal static global::System.Drawing.Bitmap Setting48 { get { return GetBitmap("Setting48"); } }
        internal static global::System.Drawing.Bitmap Shrink16 { get { return GetBitmap("Shrink16"); } }
        internal static global::System.Drawing.Bitmap Shrink24 { get { return GetBitmap("Shrink24"); } }
        internal static global::System.Drawing.Bitmap Shutdown { get { return GetBitmap("Shutdown"); } }
        internal static global::System.Drawing.Bitmap sortplan48 { get { return GetBitmap("sortplan48"); } }
        internal static global::System.Drawing.Bitmap SyncSignal48 { get { return GetBitmap("SyncSignal48"); } }
        internal static global::System.Drawing.Bitmap TableHeaderBG { get { return GetBitmap("TableHeaderBG"); } }
        internal static global::System.Drawing.Bitmap TableRowBG { get { return GetBitmap("TableRowBG"); } }
        internal static global::System.Drawing.Bitmap TipError { get { return GetBitmap("TipError"); } }
        internal static global::System.Drawing.Bitmap TipIE { get { return GetBitmap("TipIE"); } }
        internal static global::System.Drawing.Bitmap TipInfo { get { return GetBitmap("TipInfo"); } }
        internal static global::System.Drawing.Bitmap TipScreen { get { return GetBitmap("TipScreen"); } }
        internal static global::System.Drawing.Bitmap TipService { get { return GetBitmap("TipService"); } }
        internal static global::System.Drawing.Bitmap TipWarn { get { return GetBitmap("TipWarn"); } }
        internal static global::System.Drawing.Bitmap TitleLine { get { return GetBitmap("TitleLine"); } }
        internal static global::System.Drawing.Bitmap TitleMain { get { return GetBitmap("TitleMain"); } }
        internal static global::System.Drawing.Bitmap TitleManageLinkMan { get { return GetBitmap("TitleManageLinkMan"); } }
        internal static global::System.Drawing.Bitmap TitleManageUser { get { return GetBitmap("TitleManageUser"); } }
        internal static global::System.Drawing.Bitmap Undo { get { return GetBitmap("Undo"); } }
        internal static global::System.Drawing.Bitmap User16 { get { return GetBitmap("User16"); } }
        internal static global::System.Drawing.Bitmap VCS48 { get { return GetBitmap("VCS48"); } }
        internal static global::System.Drawing.Bitmap VcsStation48 { get { return GetBitmap("VcsStation48"); } }
    }
}
