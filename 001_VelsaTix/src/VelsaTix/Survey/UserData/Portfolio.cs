/*
 * Declares the portfolio model. An IPortfolio belongs to a survey and holds items and settings.
 * Each IPortfolioItem carries a definition, a raw-data definition and section page content, along
 * with its portfolio id, a type and a read-only order. Portfolios and items copy through CopyTo,
 * which takes a script adaptor, an equivalence map and an IPortfolioReport that receives messages
 * and titles. Export runs through ToDataTableCollection, with IPortfolioExportOptions choosing
 * rows, columns, edges, subpopulation ids and waves. Portfolio links tie a portfolio id to layout
 * and theme ids, per-entity visibility, selection modes and allowed ids, and resources found by
 * key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VelsaTix.Analysis.RawData;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Export;
using VelsaTix.Survey.Scripting;
using VelsaTix.User;

namespace VelsaTix.Survey.UserData
{
    public interface IPortfolio : IDbObjectSharing, IExceptionnable, IXmlTransformable, IJSONTransformableVerbosable
    {
        int SurveyId { get; set; }
        IPortfolioItemCollection Items { get; set; }
        IPortfolioSettings Settings { get; set; }
        
        string GetKey();

        Boolean Save(IUser owner);
        /// <summary>
        /// Moves several items in one call, given by id, with a MoveDirection and a target item,
        /// and reports the outcome as a Boolean; IPortfolioItem.ChangeOrder handles a single item.
        /// </summary>
        Boolean MovePortfolioItems(IList<int> itemIds, MoveDirection direction, IPortfolioItem targetItem);

        /// <summary>
        /// Returns the new portfolio; the report passed in collects messages through Append and
        /// AppendTitle, and FilePath exposes where it is kept.
        /// </summary>
        IPortfolio CopyTo(ISyvonixScriptAdapator adaptor, TalraRelsEquivalenceMap map, IPortfolioReport report);

        string ToJSON(JSONPortfolioSettings jsonSettings);
        /// <summary>
        /// The default for an optional parameter comes from the static type at the call site, so a
        /// call through IPortfolio uses null here even if an implementing class declares a
        /// different default.
        /// </summary>
        IExportDataTableCollection ToDataTableCollection(IPortfolioExportOptions options, ExportSettings exportSettings = null);
    }

    public interface IPortfolioExportOptions
    {
        IQuestionCollection Rows
        { get; set; }
        IQuestionCollection Columns
        { get; set; }
        IQuestionCollection Edges
        { get; set; }

        /// <summary>
        /// Subpopulations are chosen by plain integer id, while the three axes are question
        /// collections.
        /// </summary>
        IList<int> SubPopulationIds
        { get; set; }

        IWaveCollection Waves
        { get; set; }

    }

    public interface IPortfolioItemCollection : IBasicList<IPortfolioItem>, IXmlTransformable, IJSONTransformable
    {
        string ToJSON(JSONPortfolioSettings jsonSettings);
    }

    /// <summary>
    /// Enumerates as string-keyed pairs; values can be written through the indexer or through
    /// Update, and Contains checks a key.
    /// </summary>
    public interface IPortfolioItemLoadingOptions : IEnumerable<KeyValuePair<string, ePortfolioItemLoadingType>>, IXmlTransformable, ICloneable<IPortfolioItemLoadingOptions>
    {
        ePortfolioItemLoadingType this[string portfolioItemLoadingTypeItem] { get; set; }
        bool Contains(string portfolioItemLoadingTypeItem);
        void Update(string key, ePortfolioItemLoadingType value);
    }

    public interface IPortfolioSettings : IExceptionnable, IXmlTransformable
    {
        IMergeOptionsExport ExportOptions
        { get; set; }
    }

    public interface IPortfolioItem : IDbObject, IExceptionnable, IMd5, IXmlTransformable, IJSONTransformable, ICloneable<IPortfolioItem>
    {
        IXTabDefinition Definition
        { get; set; }

        IRawDataDefinition RawDataDefinition
        { get; set; }

        string SectionPageContent
        { get; set; }

        string GetXmlDefinition();

        IPortfolioItemLoadingOptions LoadingOptions
        {
            get;
            set;
        }

        int PortfolioId
        { get; set; }
        ePortfolioItemType Type
        { get; set; }

        int SurveyId
        { get; set; }

        /// <summary>
        /// Through this interface Order can only be changed with ChangeOrder, which returns a
        /// Boolean.
        /// </summary>
        int Order
        { get; }

        Boolean ChangeOrder(int order);
        string GetKey();

        /// <summary>
        /// Saving an item takes an IXTabDefinitionContext, whereas IPortfolio.Save takes the owning
        /// IUser.
        /// </summary>
        Boolean Save(IXTabDefinitionContext context);

        string ToJSON(JSONPortfolioSettings jsonSettings);
        IExportDataTableCollection ToDataTableCollection(IPortfolioExportOptions options, ExportSettings exportSettings = null, IRawDataSettings rawDataSettings = null);

        /// <summary>
        /// Takes the target portfolio id explicitly, so a copied item can be attached to a
        /// portfolio other than PortfolioId.
        /// </summary>
        IPortfolioItem CopyTo(int targetPortfolioId, ISyvonixScriptAdapator adaptor, TalraRelsEquivalenceMap map, IPortfolioReport report);
    }
    public interface IPortfolioLink : IDbObject, IExceptionnable, IMd5, IJSONTransformable, ICloneable<IPortfolioLink>
    {
        string LinkId { get; set; }
        string Description { get; set; }
        int PortfolioId { get; set; }
        int DefaultPortfolioItemId { get; set; }
        int SurveyId { get; set; }
        int LayoutId { get; set; }
        int ThemeId { get; set; }

        double ExpireAt { get; set; }

        /// <summary>
        /// Three entity kinds share the base: single-default entities add DefaultId,
        /// multiple-default entities add DefaultIds, and standard entities add nothing.
        /// </summary>
        IPortfolioLinkEntitySingleDefault SubPopulationEntity { get; set; }
        IPortfolioLinkEntityStandard LevelEntity { get; set; }
        IPortfolioLinkEntityMultipleDefaults WavesEntity { get; set; }
        IPortfolioLinkEntityStandard ProfileRowsEntity { get; set; }
        IPortfolioLinkEntityStandard ProfileColumnsEntity { get; set; }
        IPortfolioLinkEntityStandard ProfileEdgesEntity { get; set; }

        IPortfolioLinkResourceCollection Resources { get; set; }
    }

    public interface IPortfolioCollection : IBasicList<IPortfolio>, IJSONTransformableVerbosable
    {
    }

    public interface IPortfolioLinkCollection : IBasicList<IPortfolioLink>, IJSONTransformable
    {
    }

    public interface IPortfolioLinkLayoutCollection : IBasicList<IPortfolioLinkLayout>, IJSONTransformable
    {
    }

    public interface IPortfolioLinkThemeCollection : IBasicList<IPortfolioLinkTheme>, IJSONTransformable
    {
    }

    public interface IPortfolioLinkEntityBase : IJSONTransformable, IExceptionnable
    {
        ePortfolioLinkEntityVisibility Visibility { get; set; }
        ePortfolioLinkEntitySelectionMode SelectionMode { get; set; }
        List<int> AllowedIds { get; set; }

        Boolean IsAllowed(int id);
        Boolean CanSave();
        /// <summary>
        /// The entity is saved under the id of its owning link, which the caller passes in; CanSave
        /// is a separate check declared alongside it.
        /// </summary>
        Boolean Save(int portfolioLinkId);
    }

    public interface IPortfolioLinkEntityMultipleDefaults : IPortfolioLinkEntityBase, IJSONTransformable, IExceptionnable, ICloneable<IPortfolioLinkEntityMultipleDefaults>
    {
        List<int> DefaultIds { get; set; }
    }

    public interface IPortfolioLinkEntityStandard : IPortfolioLinkEntityBase, IJSONTransformable, IExceptionnable, ICloneable<IPortfolioLinkEntityStandard>
    {
    }

    public interface IPortfolioLinkEntitySingleDefault : IPortfolioLinkEntityBase, IJSONTransformable, IExceptionnable, ICloneable<IPortfolioLinkEntitySingleDefault>
    {
        int DefaultId { get; set; }
    }

    public interface IPortfolioLinkResource : IJSONTransformable, ICloneable<IPortfolioLinkResource>
    {
        string Key { get; set; }
        int PortfolioLinkId { get; set; }
        int ResourceId { get; set; }
        string Title { get; set; }
        string Action { get; set; }
    }

    public interface IPortfolioLinkResourceCollection : IBasicList<IPortfolioLinkResource>, IJSONTransformable, ICloneable<IPortfolioLinkResourceCollection>
    {
        /// <summary>
        /// Looks up a resource by its Key string.
        /// </summary>
        IPortfolioLinkResource GetByKey(string key);
    }

    public interface IPortfolioLinkLayout : IDbObject, IExceptionnable, IMd5, IJSONTransformable
    {
        string PagePath { get; set; }
    }

    public interface IPortfolioReport
    {
        string FilePath { get; }
        void Append(String message);
        void AppendTitle(String message);
    }

    public interface IPortfolioLinkTheme : IDbObjectSharing, IExceptionnable, IMd5, IJSONTransformable
    {
        string Definition { get; set; }
        int Version { get; set; }

        void Export(System.IO.Stream outputStream);
    }

    /// <summary>
    /// Hidden checks are declared on the package, and excluded checks on its RemoveItems keys.
    /// ParentKeys is a non-generic Hashtable, so its keys and values come out as object and need
    /// casts.
    /// </summary>
    public interface TalraRelPackage : IDbObject, IExceptionnable, IMd5
    {
        int SurveyId { get; set; }
        TalraRelPackageRemovedKeys RemoveItems { get; set; }

        Boolean IsQuestionHidden(string key);
        Boolean IsResponseHidden(string key, string entryCode);

        Hashtable ParentKeys { get; set; }
    }

    public interface TalraRelPackageRemovedKeys
    {
        void AddQuestion(string value);
        /// <summary>
        /// Responses are added as one string per question key, while GetExcludedResponses returns a
        /// list of strings for each key.
        /// </summary>
        void AddResponses(string key, string responses);

        Boolean IsQuestionExcluded(string key);
        Boolean IsResponseExcluded(string key, string responseEntryCode);

        IList<string> GetExcludedQuestions();
        IDictionary<string, IList<string>> GetExcludedResponses();
        void Clear();
    }

    /// <summary>
    /// Id and Name are read-only through this interface.
    /// </summary>
    public interface IUniverse : IJSONTransformable, IMd5
    {
        int Id { get; }
        string Name { get; }
    }
}
