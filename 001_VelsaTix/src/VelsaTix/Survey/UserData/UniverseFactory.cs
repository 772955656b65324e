/*
 * Builds the list of analysis universes a user can pick from and serialises them to JSON. Ten
 * built-in universes with fixed negative ids come first. They are followed by one universe for
 * each sub-population of the context, except one whose id equals the all-interviews id. A universe
 * with a positive id is backed by a sub-population, loaded at once by the id constructor or later
 * by GetMd5. A zero or negative id gets a translated display name and a value computed from the id
 * text. The nested classes are private, so callers work only with the interfaces the three factory
 * methods return.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using VelsaTix.Core;
using VelsaTix.Security.Cryptography;

namespace VelsaTix.Survey.UserData
{
    #region IUniverseFactory

    /// <summary>
    /// Universe factory
    /// </summary>
    public static class UniverseFactory
    {
        #region Fields

        /// <summary>
        /// Id of the all interviews universe
        /// </summary>
        private const Int32 AllInterviewsId = -1;

        /// <summary>
        /// Id of the selected responses factory universe
        /// </summary>
        public const Int32 SelectedResponsesId = -2;

        /// <summary>
        /// Id of the question base factory universe
        /// </summary>
        public const Int32 QuestionBaseId = -3;

        /// <summary>
        /// Id of the answering base factory universe
        /// </summary>
        public const Int32 AnsweringBaseId = -4;

        /// <summary>
        /// Id of the selected sub population factory universe
        /// </summary>
        public const Int32 SelectedSubpopulationId = -5;

        /// <summary>
        /// Id of the unselected responses factory universe
        /// </summary>
        public const Int32 UnfilteredSelectedResponsesId = -6;

        /// <summary>
        /// Id of the unselected question base factory universe
        /// </summary>
        public const Int32 UnfilteredQuestionBaseId = -7;

        /// <summary>
        /// Id of the unselected answering base factory universe
        /// </summary>
        public const Int32 UnfilteredAnsweringBaseId = -8;

        /// <summary>
        /// Id of the Question Table base
        /// </summary>
        public const Int32 QuestionTableBase = -11;

        /// <summary>
        /// Id of the All interviews Table base
        /// </summary>
        public const Int32 AllInterviewsTableBase = -12;

        #endregion

        #region Methods

        /// <summary>
        /// Gets the universe collection
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>IUniverseCollection</returns>
        public static IUniverseCollection GetCollection(IContext context)
        {
            // The collection fills itself in its constructor, so the returned list is complete at
            // once, or empty when the context or its user is null.
            return new UniverseCollection(context);
        }

        /// <summary>
        /// Gets a universe
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="universeId">Universe id</param>
        /// <returns>IUniverse</returns>
        public static IUniverse GetUniverse(IContext context, Int32 universeId)
        {
            // A positive id loads the matching sub-population at once; zero or a negative id takes
            // a built-in name, which stays empty when the id matches none of the constants, for
            // example -9.
            return new Universe(context, universeId);
        }

        /// <summary>
        /// Gets a universe
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="subPopulation">Subpopulation</param>
        /// <returns>IUniverse</returns>
        public static IUniverse GetUniverse(IContext context, ISubPopulation subPopulation)
        {
            // Id and name are copied from the given sub-population, which must not be null because
            // its members are read straight away.
            return new Universe(context, subPopulation);
        }

        #endregion

        #region Classes

        #region UniverseCollection

        /// <summary>
        /// Represents a universe collection
        /// </summary>
        private class UniverseCollection : BasicListBase<IUniverse>, IUniverseCollection
        {
            #region Fields

            /// <summary>
            /// My context
            /// </summary>
            private readonly IContext _context;

            #endregion

            #region Constructors

            /// <summary>
            /// Creates an UniverseCollection instance
            /// </summary>
            /// <param name="context">Context</param>
            public UniverseCollection(IContext context)
            {
                this._context = context;
                // Without a context or a user nothing is added, leaving an empty list rather than
                // throwing.
                if (this._context == null || this._context.User == null)
                    return;

                // Built-ins go first so they lead the list and any JSON made from it;
                // sub-populations are appended after them.
                this.InitDefaultUniverses();
                this.InitOtherSubPop(SubPopulationFactory.GetCollection(context));
            }

            #endregion

            #region Methods

            /// <summary>
            /// Inits default universes
            /// </summary>
            private void InitDefaultUniverses()
            {
                // Clear keeps the built-ins from being added twice if this runs again; the order
                // here is the order of the list, with all-interviews (-1) last.
                this.Clear();
                this.Add(new Universe(this._context, SelectedResponsesId));
                this.Add(new Universe(this._context, QuestionBaseId));
                this.Add(new Universe(this._context, AnsweringBaseId));
                this.Add(new Universe(this._context, SelectedSubpopulationId));
                this.Add(new Universe(this._context, UnfilteredSelectedResponsesId));
                this.Add(new Universe(this._context, UnfilteredQuestionBaseId));
                this.Add(new Universe(this._context, UnfilteredAnsweringBaseId));
                this.Add(new Universe(this._context, QuestionTableBase));
                this.Add(new Universe(this._context, AllInterviewsTableBase));
                this.Add(new Universe(this._context, AllInterviewsId));
            }

            /// <summary>
            /// Inits other universes (based on subpopulation)
            /// </summary>
            /// <param name="subPopulations">Sub populations</param>
            private void InitOtherSubPop(ISubPopulationCollection subPopulations)
            {
                // The enumerator is walked by hand; each sub-population except all-interviews
                // becomes one universe.
                IEnumerator<ISubPopulation> subPopulation = subPopulations.GetEnumerator();
                while (subPopulation.MoveNext())
                {
                    // Skipped because the built-ins already hold a universe with this same id, so
                    // it would otherwise appear twice.
                    if (subPopulation.Current.Id == AllInterviewsId)
                        continue;
                    // The three-argument constructor stores only id and name, leaving the
                    // sub-population reference null until GetMd5 needs it.
                    this.Add(new Universe(this._context, subPopulation.Current.Id, subPopulation.Current.Name));
                }
            }

            public String ToJSON()
            {
                // Each universe's JSON text is appended in list order; any separators or enclosing
                // brackets come from JSONBuilder.
                var jsonBuilder = new JSONBuilder();
                foreach (IUniverse universe in this)
                {
                    jsonBuilder.Append(universe.ToJSON());
                }

                return jsonBuilder.ToString();
            }

            #endregion
        }

        #endregion

        #region Universe
        /// <summary>
        /// Represents an universe
        /// </summary>
        private class Universe : IUniverse
        {
            #region Fields

            /// <summary>
            /// The sub population
            /// </summary>
            private ISubPopulation _mSubPop;

            /// <summary>
            /// My context
            /// </summary>
            private readonly IContext _context;

            #endregion

            #region Construction

            /// <summary>
            /// Creates an Universe instance
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="subpopulation">Sub population</param>
            public Universe(IContext context, ISubPopulation subpopulation)
            {
                this._context = context;
                this._mSubPop = subpopulation;

                // Reading the members throws a NullReferenceException here if the sub-population
                // is null.
                this.Id = this._mSubPop.Id;
                this.Name = this._mSubPop.Name;
            }

            /// <summary>
            /// Creates an Universe instance
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="id">Universe id</param>
            public Universe(IContext context, Int32 id)
            {
                this._context = context;
                // Empty is the fallback name, kept for a non-positive id that matches none of the
                // constants below.
                this.Name = String.Empty;

                // Positive ids are sub-population ids resolved through SubPopulationFactory; the
                // id is then taken from the loaded sub-population rather than from the argument.
                if (id > 0)
                {
                    this._mSubPop = SubPopulationFactory.GetSubPopulation(context, id);
                    this.Id = this._mSubPop.Id;
                    this.Name = this._mSubPop.Name;
                }
                else
                {
                    // With no context or no translation, the English literals below are used
                    // instead of the translation keys.
                    Translation translation = context != null && context.Translation != null
                                                  ? context.Translation
                                                  : null;
                    this.Id = id;
                    // The checks are separate ifs over distinct constants, so at most one matches;
                    // for example -3 yields translation["optQuestionBase"], or "Question base"
                    // without a translation.
                    if (this.Id == SelectedResponsesId)
                        this.Name = translation != null
                                        ? translation["optSelectedResponses"]
                                        : "Selected responses";
                    if (this.Id == QuestionBaseId)
                        this.Name = translation != null
                                        ? translation["optQuestionBase"]
                                        : "Question base";
                    if (this.Id == AnsweringBaseId)
                        this.Name = translation != null
                                        ? translation["optAnsweringBase"]
                                        : "Answering base";
                    if (this.Id == SelectedSubpopulationId)
                        this.Name = translation != null
                                        ? translation["optSelectedSubPop"]
                                        : "Selected sub-population";
                    if (this.Id == AllInterviewsId)
                        this.Name = translation != null
                                        ? translation["optAllInterviews"]
                                        : "All interviews";
                    if (this.Id == UnfilteredSelectedResponsesId)
                        this.Name = translation != null
                                        ? translation["optUnfilteredSelectedResponses"]
                                        : "Unfiltered selected responses";
                    if (this.Id == UnfilteredQuestionBaseId)
                        this.Name = translation != null
                                        ? translation["optUnfilteredQuestionBase"]
                                        : "Unfiltered question base";
                    if (this.Id == UnfilteredAnsweringBaseId)
                        this.Name = translation != null
                                        ? translation["optUnfilteredAnsweringBase"]
                                        : "Unfiltered answering base";
                    if (this.Id == QuestionTableBase)
                        this.Name = translation != null
                                        ? translation["optQuestionTableBase"]
                                        : "Question table base";
                    if (this.Id == AllInterviewsTableBase)
                        this.Name = translation != null
                                        ? translation["optAllInterviewsTableBase"]
                                        : "All interviews for question table";
                }
            }

            /// <summary>
            /// Creates an Universe instance
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="id">Universe id</param>
            /// <param name="name">Universe name</param>
            public Universe(IContext context, Int32 id, String name)
            {
                // Nothing is looked up here; GetMd5 loads the sub-population later if the id is
                // positive.
                this._context = context;

                this.Id = id;
                this.Name = name;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Gets the id
            /// </summary>
            public Int32 Id { get; private set; }

            /// <summary>
            /// Gets the name
            /// </summary>
            public String Name { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// Emits an object with id, name and md5; producing md5 may load the sub-population,
            /// see GetMd5.
            /// </summary>
            public String ToJSON()
            {
                var jsonBuilder = new JSONBuilder();
                jsonBuilder.OpenObject();
                jsonBuilder.Append("id", this.Id);
                jsonBuilder.Append("name", this.Name);
                jsonBuilder.Append("md5", this.GetMd5());
                jsonBuilder.CloseObject();

                return jsonBuilder.ToString();
            }

            /// <summary>
            /// Gets the md5 of the universe
            /// </summary>
            public String GetMd5()
            {
                // Positive ids delegate to the sub-population's GetMd5, loading it first when the
                // three-argument constructor left it null; the loaded object is kept for later
                // calls.
                if (this.Id > 0)
                {
                    if (this._mSubPop == null)
                        this._mSubPop = SubPopulationFactory.GetSubPopulation(this._context, this.Id);
                    return this._mSubPop.GetMd5();
                }
                else
                {
                    // Built-in ids have no stored object, so the invariant-culture text of the id,
                    // for example "-4", goes to an Md5 CryptographyEngine; invariant culture keeps
                    // the minus sign the same in every locale.
                    var cryptographyEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Md5);
                    return cryptographyEngine.Encrypt(this.Id.ToString(CultureInfo.InvariantCulture));
                }
            }

            #endregion
        }
        #endregion

        #endregion
    }

    #endregion
}
