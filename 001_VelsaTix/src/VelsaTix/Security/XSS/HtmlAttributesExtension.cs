/*
 * Holds extensions as string constants, each with its leading dot. Where one kind has several
 * spellings, they share one comma-separated value, so a caller must split on commas to get each
 * variant: splitting Jpeg yields .jpeg and .jpg.
 */
namespace VelsaTix.Security.XSS
{
  /// <summary>
  /// Contains list of file extensions
  /// </summary>
  public static class HtmlAttributesExtension
  {
    #region "Fields"

    public const string Png = ".png";

    /// <summary>
    /// The whole value equals no single extension, so compare it only after splitting.
    /// </summary>
    public const string Jpeg = ".jpeg,.jpg";

    public const string Gif = ".gif";

    public const string Pdf = ".pdf";

    public const string Html = ".html,.htm";

    /// <summary>
    /// .asp is a prefix of .aspx, so a StartsWith or Contains test for Asp also matches Aspx; only
    /// an exact comparison tells the two apart.
    /// </summary>
    public const string Asp = ".asp";

    public const string Aspx = ".aspx";

    public const string Php = ".php";

    /// <summary>
    /// The comma-separated list of top-level domain extensions
    /// </summary>
    public const string TopLevelDomain =
      ".ac,.ad,.ae,.aero,.af,.ag,.ai,.al,.am,.an,.ao,.aq,.ar,.arpa,.as,.asia,.at,.au,.aw,.ax,.az,.ba,.bb,.bd,.be,.bf,.bg,.bh,.bi,.biz,.bj,.bm,.bn,.bo,.br,.bs,.bt,.bv,.bw,.by,.bz,.ca,.cat,.cc,.cd,.cf,.cg,.ch,.ci,.ck,.cl,.cm,.cn,.co,.com,.coop,.cr,.cu,.cv,.cx,.cy,.cz,.de,.dj,.dk,.dm,.do,.dz,.ec,.edu,.ee,.eg,.er,.es,.et,.eu,.fi,.fj,.fk,.fm,.fo,.fr,.ga,.gb,.gd,.ge,.gf,.gg,.gh,.gi,.gl,.gm,.gn,.gov,.gp,.gq,.gr,.gs,.gt,.gu,.gw,.gy,.hk,.hm,.hn,.hr,.ht,.hu,.id,.ie,.il,.im,.in,.info,.int,.io,.iq,.ir,.is,.it,.je,.jm,.jo,.jobs,.jp,.ke,.kg,.kh,.ki,.km,.kn,.kp,.kr,.kw,.ky,.kz,.la,.lb,.lc,.li,.lk,.lr,.ls,.lt,.lu,.lv,.ly,.ma,.mc,.md,.me,.mg,.mh,.mil,.mk,.ml,.mm,.mn,.mo,.mobi,.mp,.mq,.mr,.ms,.mt,.mu,.museum,.mv,.mw,.mx,.my,.mz,.na,.name,.nc,.ne,.net,.nf,.ng,.ni,.nl,.no,.np,.nr,.nu,.nz,.om,.org,.pa,.pe,.pf,.pg,.ph,.pk,.pl,.pm,.pn,.pr,.pro,.ps,.pt,.pw,.py,.qa,.re,.ro,.rs,.ru,.rw,.sa,.sb,.sc,.sd,.se,.sg,.sh,.si,.sj,.sk,.sl,.sm,.sn,.so,.sr,.st,.su,.sv,.sy,.sz,.tc,.td,.tel,.tf,.tg,.th,.tj,.tk,.tl,.tm,.tn,.to,.tp,.tr,.travel,.tt,.tv,.tw,.tz,.ua,.ug,.uk,.um,.us,.uy,.uz,.va,.vc,.ve,.vg,.vi,.vn,.vu,.wf,.ws,.ye,.yt,.yu,.za,.zm,.zw";

    #endregion
  }
}
