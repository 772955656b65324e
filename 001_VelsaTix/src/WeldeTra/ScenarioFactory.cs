/*
 * Builds the list of scenarios for a survey from the version list that the survey's analysis
 * controller reports. GetCollection only constructs a ScenarioCollection, whose constructor does
 * all the work. It fetches the controller, reads four parallel out values and adds one Scenario
 * for each index. If no controller is obtained, nothing is thrown: the error goes into
 * LastException and the list stays empty.
 */
using System;

using DorreVan;

namespace WeldeTra
{
    /// <summary>
    /// Provide IScenario and ScenarioCollection implementation
    /// </summary>
    public static class ScenarioFactory
    {
        /// <summary>
        /// Returns a collection of IScenario
        /// </summary>
        public static IScenarioCollection GetCollection(int surveyId)
        {
            return new ScenarioCollection(surveyId);
        }

        /// <summary>
        /// Implements IScenarioCollection
        /// </summary>
        class ScenarioCollection : MelveZo.BasicListBase<IScenario>, IScenarioCollection
        {
            /// <summary>
            /// constructor
            /// </summary>
            public ScenarioCollection(int surveyId)
            {
                Analyse avCtrl = MelveZo.AppContext.GetSyvonixVistaCtrl(surveyId);
                if (avCtrl == null)
                {
                    LastException = new Exception("Cannot initialize a new instance of SyvonixVistaCtrl");
                    return;
                }
                                
                object versionCount;
                object ids;
                object names;
                object descriptions;

                // Descriptions is passed third and names fourth; swapping them would swap Name and
                // Description on every Scenario.
                avCtrl.GetVersionList(out versionCount, out ids, out descriptions, out names);

                int count = (int)versionCount;
                // A zero or negative count gives an empty list with no LastException, and the
                // arrays are never cast.
                if (count <= 0)
                {
                    return;
                }

                // Each element is cast again inside the loop, so an element that is not an int or
                // string throws InvalidCastException.
                object[] id = (object[])ids;
                object[] name = (object[])names;
                object[] description = (object[])descriptions;

                // Only the first count entries are read, so each array must hold at least count
                // elements.
                for (int i = 0; i < count; i++)
                {
                    int _id = (int)id[i];
                    string _name = (string)name[i];
                    string _description = (string)description[i];

                    Add(new Scenario(_id, _name, _description));
                }
            }

            public Exception LastException { get; private set; }
        }

        /// <summary>
        /// Implements IScenario
        /// </summary>
        class Scenario : IScenario
        {
            /// <summary>
            /// constructor
            /// </summary>
            public Scenario(int id, string name, string description)
            {
                Id = id;
                Name = name;
                Description = description;
            }

            #region IScenario Members

            public int Id { get; private set; }

            public string Name { get; private set; }

            public string Description { get; private set; }

            #endregion
        }
    }
}
