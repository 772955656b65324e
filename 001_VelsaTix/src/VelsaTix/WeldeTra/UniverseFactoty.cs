/*
 * Builds the list of universes that a survey analysis can choose from, each with an id, a name and
 * an MD5 value for JSON output. The list opens with fixed entries that have non-positive ids:
 * selected responses -2, question base -3, answering base -4, selected subpopulation -5 and all
 * interviews -1. The survey's subpopulations are appended after them. For a User, visibility flags
 * in the user's Right gate each fixed entry and the subpopulations; for a Group, all of them are
 * added.
 */
using System;
using System.Collections.Generic;

using MelveZo;
using LorreLio;
using VelsaTix.LorreLio;
using VelreNix.Cryptography;
using VelsaTix.MelveZo;
using System.Globalization;

namespace VelsaTix.WeldeTra
{
    public sealed class UniverseFactoty
    {
        public static IUniverseCollection GetCollection(int surveyId, User myUser)
        {
            return new UniverseCollection(surveyId, myUser);
        }

        public static IUniverseCollection GetCollection(int surveyId, Group myGroup)
        {
            return new UniverseCollection(surveyId, myGroup);
        }

        public static IUniverse GetUniverse(int universeId)
        {
            return new Universe(universeId);
        }

        /// <summary>
        /// Constantes
        /// </summary>
        /// <remarks></remarks>
        public const int SelectedResponsesId = -2;
        private const int QuestionBaseId = -3;
        private const int AnsweringBaseId = -4;
        private const int SelectedSubpopulationId = -5;

        #region "UniverseCollection"

        private class UniverseCollection : global::MelveZo.BasicListBase<IUniverse>, IUniverseCollection
        {
            /// <summary>
            /// Loads the user's Right from RightId and adds the fixed universes it allows.
            /// Subpopulations follow only when the UniverseAnotherSubPop entry is visible.
            /// </summary>
            public UniverseCollection(int surveyId, User myUser)
            {
                //recuperation droit user
                Right MyRight = new Right(myUser.RightId);

                InitDefaultUniverses(MyRight);
                
                if (MyRight.Analyse["Universe"]["UniverseAnotherSubPop"].Visible)
                {
                    InitOtherSubPop(SubPopulationFactory.GetCollection(surveyId, myUser));
                }
                
            }

            public UniverseCollection(int surveyId, Group myGroup)
            {
                InitDefaultUniverses();
                InitOtherSubPop(SubPopulationFactory.GetCollection(surveyId, myGroup));
            }

            /// <summary>
            /// Adds each fixed universe only when its flag under Analyse["Universe"] is visible,
            /// keeping the order -2, -3, -4, -5, -1. A right with no visible flags yields no fixed
            /// entries.
            /// </summary>
            private void InitDefaultUniverses(Right myRight)
            {
                if (myRight.Analyse["Universe"]["UniverseSelResponses"].Visible)
                {
                    this.Add(new Universe(SelectedResponsesId));
                }
                
                if (myRight.Analyse["Universe"]["UniverseQuestionBase"].Visible)
                {
                    this.Add(new Universe(QuestionBaseId));
                }
                
                if (myRight.Analyse["Universe"]["UniverseAnsweringBase"].Visible)
                {
                    this.Add(new Universe(AnsweringBaseId));
                }

                
                if (myRight.Analyse["Universe"]["UniverseSelSubPop"].Visible)
                {
                    this.Add(new Universe(SelectedSubpopulationId));
                }

                if (myRight.Analyse["Universe"]["UniverseAllInterview"].Visible)
                {
                    this.Add(new Universe(-1));
                }
            }

            /// <summary>
            /// Used for groups: adds all five fixed entries in the same order, with no rights
            /// check.
            /// </summary>
            private void InitDefaultUniverses()
            {
                this.Add(new Universe(SelectedResponsesId));
                this.Add(new Universe(QuestionBaseId));
                this.Add(new Universe(AnsweringBaseId));
                this.Add(new Universe(SelectedSubpopulationId));
                this.Add(new Universe(-1));
            }

            /// <summary>
            /// Skips a subpopulation whose Id is -1, the id already used by the all-interviews
            /// entry. Each added entry takes its id and name directly, so no subpopulation lookup
            /// happens until GetMD5.
            /// </summary>
            private void InitOtherSubPop(ISubPopulationCollection subPopulations)
            {
                IEnumerator<ISubPopulation> aCurolEnum = subPopulations.GetEnumerator();
                while (aCurolEnum.MoveNext())
                {
                    if (aCurolEnum.Current.Id != -1)
                    {
                        this.Add(new Universe(aCurolEnum.Current.Id, aCurolEnum.Current.Name));
                    }
                }
            }

            /// <summary>
            /// Appends each universe's JSON to one builder, in list order.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder jsonBuilder = new JSONBuilder();
                foreach (IUniverse r in this)
                {
                    jsonBuilder.Append(r.ToJSON());
                }
                return jsonBuilder.ToString();
            }
        }

        #endregion

        #region "Universe"

        private class Universe : IUniverse
        {
            /// <summary>
            /// Set by the one-argument constructor for positive ids. The (id, name) constructor
            /// leaves it null, and GetMD5 loads it on demand.
            /// </summary>
            private ISubPopulation _mSubPop;

            /// <summary>
            /// Positive ids are loaded as subpopulations and take their id and name from them. Zero
            /// and negative ids get a translated label. An id that matches none of the constants,
            /// such as 0 or -6, keeps the empty Name.
            /// </summary>
            public Universe(int id)
            {
                Name = string.Empty;
                if (id > 0)
                {
                    _mSubPop = SubPopulationFactory.GetSubPopulation(id);
                    this.Id = _mSubPop.Id;
                    this.Name = _mSubPop.Name;
                }
                else
                {
                    Translation MyTranslation = AppContext.GetTranslation();
                    this.Id = id;
                    
                    if (Id == SelectedResponsesId)
                    {
                        Name = MyTranslation["txtUseSelectedResponses"];
                    }
                    
                    if (Id == QuestionBaseId)
                    {
                        Name = MyTranslation["txtUseQuestionBase"];
                    }

                    if (Id == AnsweringBaseId)
                    {
                        Name = MyTranslation["txtUseAnsweringBase"];
                    }

                    if (Id == SelectedSubpopulationId)
                    {
                        Name = MyTranslation["txtUseSelectedSubPop"];
                    }
                    
                    if (Id == -1)
                    {
                        Name = MyTranslation["txtAllInterviews"];
                    }
                    
                }
            }

            public Universe(int id, string name)
            {
                this.Id = id;
                this.Name = name;
            }

            #region IUniverse Members

            public int Id { get; private set; }

            public string Name { get; private set; }

            public string ToJSON()
            {
                JSONBuilder jsonBuilder = new JSONBuilder();
                jsonBuilder.OpenObject();
                jsonBuilder.Append("id", this.Id);
                jsonBuilder.Append("name", this.Name);
                jsonBuilder.Append("md5", this.GetMD5());
                jsonBuilder.CloseObject();
                return jsonBuilder.ToString();
            }

            /// <summary>
            /// Positive ids return the subpopulation's own MD5 value; all other ids return an MD5
            /// of the id text.
            /// </summary>
            public string GetMD5()
            {
                if (Id > 0)
                {
                    if (_mSubPop == null)
                    {
                        _mSubPop = SubPopulationFactory.GetSubPopulation(Id);
                    }
                    return _mSubPop.GetMD5();
                }
                else
                {
                    CryptographyEngine aEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.MD5);
                    // Writes the id with the invariant culture, so -2 always hashes the text "-2"
                    // whatever the current culture.
                    return aEngine.Encrypt(Id.ToString(CultureInfo.InvariantCulture));
                }
            }


            #endregion
        }

        #endregion
    }
}
