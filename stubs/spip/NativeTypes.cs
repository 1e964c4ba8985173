// Stand-in for the host's native types that Module1 names. They are opaque: Module1 reaches their
// fields by offset, so only the nested enums it reads have members.
namespace Spip
{
    /// <summary>
    /// Declares empty structs that serve only as pointer targets, so their size and layout carry no
    /// meaning and their contents are reached through raw offsets. The nested enums name only the
    /// values in use: ENotifyBrokerMessage gets 0 and 1 from declaration order, and EFollowMode has
    /// no members, so its values are cast from integers.
    /// </summary>
    internal struct AFX_MSGMAP { }
    internal struct CArchive { }
    internal struct CBCGPGridCtrl { }
    internal struct CBCGPGridRow { }
    internal struct CBCGPToolBar { }
    internal struct CImageManager { }
    internal struct CRootAdmin { }
    internal struct CUnit { }
    internal struct CCompatMDIChildWnd { }
    internal struct CDecorationManager { }
    internal struct CDockingPane { }
    internal struct CGridBaseOutputCtrl { }
    internal struct CGridBaseResultRow { }
    internal struct CGridUpdater { }
    internal struct CMeasureStatOperation { }
    internal struct CObject { }
    internal struct CPaneToolBar { }
    internal struct CParameter { }
    internal struct CParameterOutput { }
    internal struct CRoughnessPane { }
    internal struct CStr { }
    internal struct CStrArray { }
    internal struct CWinApp { }
    internal struct SClassificationGroup { }
    internal struct SImageInfo { }
    internal struct SMeasureResultColumnInfo { }
    internal struct SParameterGroup { }
    internal struct SParameterOutputGroup { }
    internal struct _iobuf { }
    internal struct cw { }
    internal struct da { }
    internal struct db { }
    internal struct dc { }
    internal struct dd { }
    internal struct de { }
    internal struct oh { }
    internal struct tagHELPINFO { }
    internal struct COperation
    {
        internal struct SConfigTextEntry { }
        internal struct SConfiguration { }
    }
    internal struct CMeasureResultPaneManager
    {
        internal enum EFollowMode { }
    }
    internal struct CGUINotifyBroker
    {
        internal enum ENotifyBrokerMessage { ID_GUI_BORKER_MSG_MANAGER_CHANGED, ID_GUI_BORKER_MSG_SHAPE_CHANGED }
    }
    internal struct _bstr_t
    {
        internal struct Data_t { }
    }
    internal struct ib
    {
        internal struct CNode { }
    }
    internal struct CRoughnessOperation
    {
        internal struct SCommonConfiguration { }
        internal struct SPlugInsConfiguration { }
        internal struct SSPIPLegacyConfiguration { }
    }
    internal struct CThresholdOperation
    {
        internal struct SConfiguration { }
    }
    internal struct CWatershedOperation
    {
        internal struct SConfiguration { }
    }
    internal struct _variant_t { }
    internal struct _GUID { }
    internal struct tagVARIANT { }
    namespace ATL
    {
        internal struct dk { }
        internal struct ny { }
    }
    namespace std
    {
        internal struct _Container_base0 { }
        internal struct _Nonscalar_ptr_iterator_tag { }
        internal struct ai { }
        internal struct bad_weak_ptr { }
        internal struct bc { }
        internal struct bd { }
        internal struct bl { }
        internal struct bm { }
        internal struct bo { }
        internal struct bq { }
        internal struct br { }
        internal struct bs { }
        internal struct bu { }
        internal struct ca { }
        internal struct ck { }
        internal struct cz { }
        internal struct df { }
        internal struct dg { }
        internal struct dh { }
        internal struct dl { }
        internal struct dm { }
        internal struct dp { }
        internal struct dq { }
        internal struct dr
        {
            internal enum _Initfl { _Newfl, _Openfl, _Closefl }
        }
        internal struct ds { }
        internal struct dt { }
        internal struct dv { }
        internal struct dw { }
        internal struct dx { }
        internal struct ea { }
        internal struct eb { }
        internal struct ec { }
        internal struct ed { }
        internal struct eg { }
        internal struct el { }
        internal struct em { }
        internal struct eo { }
        internal struct er { }
        internal struct et { }
        internal struct eu { }
        internal struct ev { }
        internal struct ew { }
        internal struct ex { }
        internal struct exception { }
        internal struct fc { }
        internal struct fd { }
        internal struct fe { }
        internal struct ff { }
        internal struct fg { }
        internal struct fk { }
        internal struct fl { }
        internal struct fu { }
        internal struct fv { }
        internal struct fx { }
        internal struct fy { }
        internal struct fz { }
        internal struct gd { }
        internal struct gg { }
        internal struct gi { }
        internal struct gj { }
        internal struct gk { }
        internal struct gn { }
        internal struct go { }
        internal struct gp { }
        internal struct gq { }
        internal struct gs { }
        internal struct gt { }
        internal struct gv { }
        internal struct gw { }
        internal struct gx { }
        internal struct gz { }
        internal struct ha { }
        internal struct hb { }
        internal struct hc { }
        internal struct hd { }
        internal struct he { }
        internal struct hf { }
        internal struct hg { }
        internal struct hh { }
        internal struct hi { }
        internal struct hj { }
        internal struct hk { }
        internal struct hl { }
        internal struct hn { }
        internal struct hp { }
        internal struct hq { }
        internal struct hs { }
        internal struct ht { }
        internal struct hv { }
        internal struct hw { }
        internal struct hx { }
        internal struct hy { }
        internal struct jd { }
        internal struct je { }
        internal struct nl { }
        internal struct oc { }
        internal struct oe { }
        internal struct of { }
        internal struct pd { }
        internal struct pl { }
        internal struct runtime_error { }
    }
}
