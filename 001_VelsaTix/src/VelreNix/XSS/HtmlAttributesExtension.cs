namespace VelreNix.XSS
{
    /// <summary>
    /// List of extension types that should be accepted.
    /// </summary>
    public sealed class HtmlAttributesExtension
    {
        #region Image extension
        /// <summary>
        /// PNG
        /// </summary>
        public const string PNG = ".png";

        /// <summary>
        /// JPEG
        /// </summary>
        public const string JPEG = ".jpeg,.jpg";

        /// <summary>
        /// GIF
        /// </summary>
        public const string GIF = ".gif";

        /// <summary>
        /// PDF file
        /// </summary>
        public const string PDF = ".pdf";
        #endregion

        #region Html extension (dynamic)
        /// <summary>
        /// HTML file
        /// </summary>
        public const string HTML = ".html,.htm";

        /// <summary>
        /// ASP file
        /// </summary>
        public const string ASP = ".asp";

        /// <summary>
        /// ASPX file
        /// </summary>
        public const string ASPX = ".aspx";

        /// <summary>
        /// PHP file
        /// </summary>
        public const string PHP = ".php";
        #endregion


        /// <summary>
        /// Domain name extension https://en.wikipedia.org/wiki/List_of_Internet_top-level_domains#C
        /// </summary>
        public const string TOP_LEVEL_DOMAIN = ".ac,.ad,.ae,.aero,.af,.ag,.ai,.al,.am,.an,.ao,.aq,.ar,.arpa,.as,.asia,.at,.au,.aw,.ax,.az,.ba,.bb,.bd,.be,.bf,.bg,.bh,.bi,.biz,.bj,.bm,.bn,.bo,.br,.bs,.bt,.bv,.bw,.by,.bz,.ca,.cat,.cc,.cd,.cf,.cg,.ch,.ci,.ck,.cl,.cm,.cn,.co,.com,.coop,.cr,.cu,.cv,.cx,.cy,.cz,.de,.dj,.dk,.dm,.do,.dz,.ec,.edu,.ee,.eg,.er,.es,.et,.eu,.fi,.fj,.fk,.fm,.fo,.fr,.ga,.gb,.gd,.ge,.gf,.gg,.gh,.gi,.gl,.gm,.gn,.gov,.gp,.gq,.gr,.gs,.gt,.gu,.gw,.gy,.hk,.hm,.hn,.hr,.ht,.hu,.id,.ie,.il,.im,.in,.info,.int,.io,.iq,.ir,.is,.it,.je,.jm,.jo,.jobs,.jp,.ke,.kg,.kh,.ki,.km,.kn,.kp,.kr,.kw,.ky,.kz,.la,.lb,.lc,.li,.lk,.lr,.ls,.lt,.lu,.lv,.ly,.ma,.mc,.md,.me,.mg,.mh,.mil,.mk,.ml,.mm,.mn,.mo,.mobi,.mp,.mq,.mr,.ms,.mt,.mu,.museum,.mv,.mw,.mx,.my,.mz,.na,.name,.nc,.ne,.net,.nf,.ng,.ni,.nl,.no,.np,.nr,.nu,.nz,.om,.org,.pa,.pe,.pf,.pg,.ph,.pk,.pl,.pm,.pn,.pr,.pro,.ps,.pt,.pw,.py,.qa,.re,.ro,.rs,.ru,.rw,.sa,.sb,.sc,.sd,.se,.sg,.sh,.si,.sj,.sk,.sl,.sm,.sn,.so,.sr,.st,.su,.sv,.sy,.sz,.tc,.td,.tel,.tf,.tg,.th,.tj,.tk,.tl,.tm,.tn,.to,.tp,.tr,.travel,.tt,.tv,.tw,.tz,.ua,.ug,.uk,.um,.us,.uy,.uz,.va,.vc,.ve,.vg,.vi,.vn,.vu,.wf,.ws,.ye,.yt,.yu,.za,.zm,.zw";
    }
}
