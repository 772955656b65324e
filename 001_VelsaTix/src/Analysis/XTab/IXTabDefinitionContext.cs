using System;
using System.Xml;

using MelveZo;
using WeldeTra;
using LorreLio;
using TelneNo;
using Analysis.UserData;

namespace Analysis.XTab
{
   /// <summary>Crosstab definition's context interface</summary>
    /// <remarks>This context is used to have additionnal references</remarks>
    /// <example>This context is used to store the subpopulations that was not loaded with the crosstab definition</example>
    public interface IXTabDefinitionContext : IXMLTransformable
    {
        /// <summary>Adding an additionnal sub populations</summary>
        /// <param name="SubPopulation">A subpopulation</param>
        void AddSubPopulation(ISubPopulation SubPopulation);
        /// <summary>Check if the sub population was loaded</summary>
        /// <param name="SubPopulationId">The Id of the subpopulation</param>
        /// <returns>
        /// True if the sub population is loaded, else False
        /// </returns>
        bool ContainsSubPopulation(int SubPopulationId);
        /// <summary>Load subpopulations that are referenced in XML representation of the CrossTabulation in question</summary>
        /// <param name="XmlRoot">XML representation of the crosstab definition</param>
        /// <param name="LoadingType">Type of loading (Static/Dynamic)</param>
        void LoadSubPopulations(XmlNode XmlRoot, ePortfolioItemLoadingType LoadingType);
        /// <summary>Load subpopulations that are referenced in XML representation of the CrossTabulation in question</summary>
        /// <param name="XmlRoot">XML representation of the crosstab definition</param>
        /// <param name="Report">Report object for logging missing subpopulations</param>
        void LoadSubPopulations(XmlNode XmlRoot, ref IPortfolioReport Report);
        /// <summary>Gets or sets the flag that indicates if matching will be done by name or id</summary>
        bool MatchSubPopulationByName
        {
            // When true, subpopulations are matched by name instead of Id, for example when
            // copying between surveys.
            get;
            set;
        }
        /// <summary>The survey ID</summary>
        int SurveyId
        {
            get;
            set;
        }
        /// <summary>The user ID</summary>
        int UserId
        {
            // Identifies the user whose subpopulations are resolved.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the location where the profiles will be copied (in any location or only in wave)
        /// </summary>
        int ApplyTo
        {
            // Plain int that controls where copied profiles go, either any location or waves only.
            get;
            set;
        }
        /// <summary>Get the subpopulation identified by its Id</summary>
        /// <param name="SubPopulationId">The Id of the subpopulation</param>
        /// <returns>
        /// A subpopulation object
        /// </returns>
        ISubPopulation GetSubPopulation(int SubPopulationId);
    }
}
