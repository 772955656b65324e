/*
 * Builds the list of universes a survey analysis can be limited to: five predefined universes with
 * negative ids, plus the survey's subpopulations with positive ids. A collection built for a user
 * includes only the predefined universes whose right flags are visible, and adds subpopulations
 * only when a separate flag allows it. A collection built for a group includes all five predefined
 * universes and every subpopulation except one with id -1. Each universe gets its name from a
 * translation key or from its subpopulation, and serializes as id, name and an MD5 value.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using MelveZo;
using VelreNix;
using VelreNix.Cryptography;
using LorreLio;


namespace WeldeTra
{
    public sealed class UniverseFactoty
    {
        #region Constructors

        public static IUniverseCollection GetCollection(int SurveyId, User MyUser)
        {
            return new UniverseCollection(SurveyId, MyUser);
        }

        public static IUniverseCollection GetCollection(int SurveyId, Group MyGroup)
        {
            return new UniverseCollection(SurveyId, MyGroup);
        }

        /// <summary>
        /// A non-positive id gives a predefined universe named from translations; a positive id
        /// loads that subpopulation at construction.
        /// </summary>
        public static IUniverse GetUniverse(int UniverseId)
        {
            return new Universe(UniverseId);
        }

        #endregion


        #region identifiant predefinis des groupes

        /// <summary>
        /// Universe treats any id of zero or below as predefined and any positive id as a
        /// subpopulation id, so these values must stay non-positive.
        /// </summary>
        public const int SELECTED_RESPONSES_ID		= -2;
        private const int QUESTION_BASE_ID			= -3;
        private const int ANSWERING_BASE_ID			= -4;
        private const int SELECTED_SUBPOPULATION_ID	= -5;
        private const int ALL_INTERVIEWS_ID			= -1;
		
        #endregion


        #region UniverseCollection implementation

        private class UniverseCollection : BasicListBase<IUniverse>, IUniverseCollection
        {
            /// <summary>
            /// Predefined universes are added before subpopulations, which fixes their order in the
            /// list and in ToJSON.
            /// </summary>
            public UniverseCollection(int SurveyId, User MyUser)
            {
                Right MyRight = new Right(MyUser.RightId);

                InitDefaultUniverses(MyRight);

                if (MyRight.Analyse["Universe"]["UniverseAnotherSubPop"].Visible) {
                    InitOtherSubPop(SubPopulationFactory.GetCollection(SurveyId, MyUser));
                }
            }

            /// <summary>
            /// Unlike the user constructor, no right flags are checked here.
            /// </summary>
            public UniverseCollection(int SurveyId, Group MyGroup)
            {
                InitDefaultUniverses();
                InitOtherSubPop(SubPopulationFactory.GetCollection(SurveyId, MyGroup));
            }

            #region Private methods

            /// <summary>
            /// Each predefined universe is added only if its own flag is visible, so a user may see
            /// anywhere from none to all five.
            /// </summary>
            private void InitDefaultUniverses(Right MyRight)
            {
                // Droit utilisateur contrôlé
                if (MyRight.Analyse["Universe"]["UniverseSelResponses"].Visible) {
                    Add(new Universe(SELECTED_RESPONSES_ID));
                }
                if (MyRight.Analyse["Universe"]["UniverseQuestionBase"].Visible) {
                    Add(new Universe(QUESTION_BASE_ID));
                }
                if (MyRight.Analyse["Universe"]["UniverseAnsweringBase"].Visible) {
                    Add(new Universe(ANSWERING_BASE_ID));
                }
                if (MyRight.Analyse["Universe"]["UniverseSelSubPop"].Visible) {
                    Add(new Universe(SELECTED_SUBPOPULATION_ID));
                }
                if (MyRight.Analyse["Universe"]["UniverseAllInterview"].Visible) {
                    Add(new Universe(ALL_INTERVIEWS_ID));
                }
            }

            private void InitDefaultUniverses()
            {
                //On créé les univers par défaut
                Add(new Universe(SELECTED_RESPONSES_ID));
                Add(new Universe(QUESTION_BASE_ID));
                Add(new Universe(ANSWERING_BASE_ID));
                Add(new Universe(SELECTED_SUBPOPULATION_ID));
                Add(new Universe(ALL_INTERVIEWS_ID));
            }

            /// <summary>
            /// Entries use the two-argument constructor, so no subpopulation lookup happens here;
            /// m_subPop stays null until GetMD5 needs it.
            /// </summary>
            private void InitOtherSubPop(ISubPopulationCollection SubPopulations)
            {
                IEnumerator<ISubPopulation> SubPopEnum = SubPopulations.GetEnumerator();
                while (SubPopEnum.MoveNext()) {
                    // A subpopulation with id -1 is skipped because that id belongs to the
                    // predefined all-interviews universe.
                    if (SubPopEnum.Current.Id != ALL_INTERVIEWS_ID)
                    {
                        Add(new Universe(SubPopEnum.Current.Id, SubPopEnum.Current.Name));
                    }
                }
            }
            #endregion


            /// <summary>
            /// The result is each universe's JSON appended in list order.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder JSON = new JSONBuilder();

                foreach(IUniverse Univers in this) {
                    JSON.Append(Univers.ToJSON());
                }

                return JSON.ToString();
            }
        }
        #endregion


        #region Universe implementation

        private class Universe : IUniverse
        {
            private int m_nId = 0;				// identifiant de l'univers
            private string m_strName = string.Empty;// nom de l'univers

            /// <summary>
            /// Set by the one-argument constructor for a positive id, or loaded and cached by the
            /// first GetMD5 call.
            /// </summary>
            private ISubPopulation m_subPop;	// les sous populations standards peuvent être utilisées comme universe


            /// <summary>
            /// A non-positive id not among the five constants, such as 0 or -6, keeps that id with
            /// an empty name.
            /// </summary>
            public Universe(int Id)
            {
                if (Id <= 0) {
                    Translation Tr = AppContext.GetTranslation();
                    m_nId = Id;

                    if (m_nId == SELECTED_RESPONSES_ID)
                        m_strName = Tr["txtUseSelectedResponses"];
                    if (m_nId == QUESTION_BASE_ID)
                        m_strName = Tr["txtUseQuestionBase"];
                    if (m_nId == ANSWERING_BASE_ID)
                        m_strName = Tr["txtUseAnsweringBase"];
                    if (m_nId == SELECTED_SUBPOPULATION_ID)
                        m_strName = Tr["txtUseSelectedSubPop"];
                    if (m_nId == ALL_INTERVIEWS_ID)
                        m_strName = Tr["txtAllInterviews"];
                } else {
                    m_subPop = SubPopulationFactory.GetSubPopulation(Id);
                    // The id is re-read from the loaded subpopulation rather than copied from the
                    // argument.
                    m_nId = m_subPop.Id;
                    m_strName = m_subPop.Name;
                }
            }

            /// <summary>
            /// The caller's id and name are stored without any lookup or translation.
            /// </summary>
            public Universe(int Id, string Name)
            {
                m_nId = Id;
                m_strName = Name;
            }
            #region Properties
            public int Id
            {
                get { return m_nId; }
            }
            public string Name
            {
                get { return m_strName; }
            }
            #endregion


            public string ToJSON()
            {
                JSONBuilder JSON = new JSONBuilder();

                JSON.OpenObject();
                JSON.Append("id", Id);
                JSON.Append("name", Name);
                JSON.Append("md5", GetMD5());
                JSON.CloseObject();

                return JSON.ToString();
            }

            /// <summary>
            /// For a positive id the hash comes from the subpopulation, loaded on first use.
            /// Otherwise the decimal text of the id, for example "-2", goes to the MD5 engine, so
            /// each predefined universe always gets the same value.
            /// </summary>
            public string GetMD5()
            {
                if (Id > 0) {
                    if (m_subPop == null)
                        m_subPop = SubPopulationFactory.GetSubPopulation(Id);
                    return m_subPop.GetMD5();
                } else {
                    CryptographyEngine MyCrypto = new CryptographyEngine(CryptographyEngine.AlgorithmType.MD5);  // avec crypter en MD5	
                    return MyCrypto.Encrypt(Id.ToString());
                }
            }
        }
        #endregion
    }
}
