/*
 * Loads the AV_Language rows into the collection, then swaps each loaded entry for a Language
 * object wrapping it, so the indexer and GetById can return Language objects. The public
 * constructor loads with Load(false). The private constructor, when asked to leave out disabled
 * languages, loads with its own SQL query instead.
 */
using System;
using System.Collections.Generic;
using TelneNo;

namespace MelveZo
{
    //**************************************************************************
    /// <summary>
    /// Summary description for LanguageCollection.
    /// </summary>
    public class LanguageCollection : DbObjectCollectionBase
    {
        //***************************************************************************
        /// <summary>
        /// Constructor
        /// </summary>
        public LanguageCollection()
        {
            InitLanguages(false);
        }

        //***************************************************************************
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="WithoutDisabled">if true, we don't create disabled languages</param>
        private LanguageCollection(Boolean WithoutDisabled)
        {
            InitLanguages(WithoutDisabled);
        }

        private void InitLanguages(Boolean WithoutDisabled)
        {
            Init("AV_Language", "LanguageId", "LanguageCaption");

            if (!WithoutDisabled)
            {
                Load(false);
            }
            else
            {
                String	SQL;
                // Only rows with IsDisabled=0 and isDeleted=0 are kept, sorted by LanguageCaption.
                SQL = "SELECT * FROM AV_Language WHERE IsDisabled=0 AND isDeleted=0 Order by LanguageCaption";
                Load(SQL);
            }
            // This must run after loading, because the indexer's cast to Language relies on each
            // entry having been replaced with a wrapper here.
            for (Int32 inx = 0; inx < Count; inx++)
            {
                Language curLanguage = new Language((DbObjectComposite)List[inx]);
                List[inx] = curLanguage;
            }

        }

        //***************************************************************************
        /// <summary>
        /// Access the element at the index
        /// </summary>
        public Language this[Int32 Index]
        {
            get
            {
                return (Language)(List[Index]);
            }
            set
            {
                List[Index] = value;
            }

        }
        //***************************************************************************
        /// <summary>
        /// Return the Language by Id
        /// </summary>
        public Language GetById(Int32 Id)
        {
            Object		obj = GetObjectById(Id); 

            // A null from GetObjectById is returned as null rather than being cast.
            if (obj == null)
                return null;

            return (Language)obj;
        }		
    }
}
