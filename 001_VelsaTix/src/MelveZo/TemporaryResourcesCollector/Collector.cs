namespace MelveZo.TemporaryResourcesCollector
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Cet abstract class implémente les fonctions communes à tous les collecteurs
    /// En particulier, il permet le principe de collecteur décoré, chaque collecteur
    /// peut nécessiter beaucoup de collecte, il est alors impossible de tout, ou partie,
    /// implémenter cette collecte pour la classe mère.
    /// C'est pourquoi j'implémente le principe de collecteur décoré (utilisation du pattern
    /// décorateur). 
    /// (on n'utilise que la première papire, mais vous comprenez):
    /// la première collecte au niveau de l'utilisateur: on collecte tous ses Temp Resources qui peuvent être supprimé,
    /// (mais on le repasera plus tard)
    /// la seconde collecte au niveau de l'utilisateur et du survey: on collecte dans la liste des SubPopulation 
    /// d'un survey les éléments temporaires qui ne sont plus nécessaires pour les supprimer
    /// La manière dont j'ai implémenté cela permet, si besoin est de rajouter très facilement 
    /// de nouveau Décorateur collecteur
    /// </summary>
    public abstract class Collector : MelveZo.TemporaryResourcesCollector.ICollector
    {
        private ICollector m_MyDecoratedCollector = null;

        /// <summary>
        /// A partir d'un Collector, génère un collecteur décorant ce Collector.
        /// Voir Design pattern décorateur.
        /// </summary>
        /// <param name="DecoratedCollector">Collector précédent deans la chaine de décoration</param>
        protected void New(ICollector DecoratedCollector)
        {
            // A null collector ends the chain; DoDecoratedCollect then does nothing.
            m_MyDecoratedCollector = DecoratedCollector;
        }
        protected abstract void DoCurrentCollect();
        #region ICollector
        /// <summary>
        /// Point d'entrée pour la collecte.
        /// </summary>
        public virtual void Collect()
        {
            // The current collector runs before the one it decorates, so the chain runs outermost
            // first.
            DoCurrentCollect();
            DoDecoratedCollect();
        }
        #endregion ICollecteur
        /// <summary>
        /// Pattern Decorateur:
        /// La classe actuelle décore(en réalité, elle ne décore pas, 
        /// elle ne fait que contenir une référence sur le collecteur décoré
        /// cette méthode, appelé en chaine permet de lancer 
        /// la méthode Collect sur le décorateur.
        /// </summary>
        protected virtual void DoDecoratedCollect()
        {
            if (m_MyDecoratedCollector == null)
                return;
            m_MyDecoratedCollector.Collect();
        }
    }


    /// <summary>
    /// Collector qui s'occupe des sessions
    /// </summary>
    public class SessionsCollector : Collector
    {
        private const int BACKUP_MAX_DAYS = 2;
        private const int SESSION_BASED_COOKIE_TIMEOUT_IN_HOUR = 6;
        private struct sessionInfo
        {
            public bool IsEmpty;
            public string SessionId;
            public bool BasedOnCookie;
            public DateTime CreationDate;
        }

        public SessionsCollector()
            : base()
        { }
        public SessionsCollector(ICollector DecoratedCollector)
            : base()
        {
            New(DecoratedCollector);
        }

        protected override void DoCurrentCollect()
        {
            AppSettings appSettings = AppSettings.GetInstance();
            string userResourcesTemporaryFile = String.Format(
                "{0}UserResources\\TemporaryFiles\\",
                appSettings[AppSettings.eKey.PATHSyvonixVista]);
            if (!Directory.Exists(userResourcesTemporaryFile))
                return;
            string[] dirs = Directory.GetDirectories(userResourcesTemporaryFile);
            foreach (string dir in dirs)
            {
                // Folders are addressed with a trailing backslash, because the file names below
                // and the sub-population lookup append straight onto this path.
                string SessionResourcesDirectoryPath = dir + "\\";
                string PortfolioCachePath = SessionResourcesDirectoryPath + "pCache.xml";
                // A folder that holds a portfolio cache is left to PortfolioCollector, so no
                // folder is handled by both collectors.
                if (File.Exists(PortfolioCachePath))
                    continue;
                sessionInfo sessionInfo = GetSessionInfoFromFile(SessionResourcesDirectoryPath);
                // A folder whose session info is missing, empty, unreadable or has no SessionId
                // counts as removable at once.
                if (!IsRemovable(sessionInfo))
                    continue;
                // Sub-populations are deleted while the folder still exists, since they are found
                // by listing this session directory.
                CleanTemporarySubPopulation(SessionResourcesDirectoryPath);

                // Trailing backslashes are stripped so the archive sits beside the folder, e.g.
                // "...\TemporaryFiles\abc" gives "...\TemporaryFiles\abc.zip", not a file inside
                // the folder.
                string destinationArck = dir;
                while(destinationArck.Substring(destinationArck.Length - 1, 1) == "\\") {
                    destinationArck = destinationArck.Remove(destinationArck.Length - 1, 1);
                }
                destinationArck += ".zip";
                Zipper z = new Zipper(destinationArck);
                z.ZipDirectory(SessionResourcesDirectoryPath);

                // The folder is deleted only after it has been zipped.
                FileIO.DeleteDirectory(SessionResourcesDirectoryPath);
            }
            //Nettoyage périodique des archives (on les supprime au bout de 'BACKUP_MAX_DAYS' jours 
            string[] backups = Directory.GetFiles(userResourcesTemporaryFile);
            // Every file at the top level of TemporaryFiles is treated as an archive, so any other
            // file placed there is purged on the same schedule.
            foreach(string backup in backups) {
                FileInfo fileInfo = new FileInfo(backup);
                // Creation time plus 2 days: an archive created on day 1 at 10:00 is deleted by
                // the first pass after day 3 at 10:00.
                DateTime creationDate = fileInfo.CreationTime.AddDays(BACKUP_MAX_DAYS);
                if (creationDate.CompareTo(DateTime.Now) < 0) {
                    File.Delete(backup);
                }
            }
        }
        //*****************************************
        private sessionInfo GetSessionInfoFromFile(
            string DirectoryPath)
        {
            sessionInfo result = new sessionInfo();
            result.IsEmpty = true;

            string smtpInfoPath = DirectoryPath + "SessionInfos.xml";
            if (!File.Exists(smtpInfoPath))
                return result;

            // The reader is closed by hand, so an exception thrown by ReadToEnd leaves the file
            // open.
            StreamReader stream = new StreamReader(smtpInfoPath);
            string content = stream.ReadToEnd();
            stream.Close();

            if (content == string.Empty)
                return result;

            HashList resultList = new HashList();
            if (!resultList.FromXml(content, "main", string.Empty, string.Empty))
            {
                return result;
            }

            if (!resultList.ContainsKey("SessionId"))
                return result;

            // From here on the session counts as identified, and its removal depends on the
            // session state or the cookie timeout.
            result.IsEmpty = false;
            result.SessionId = resultList["SessionId"].ToString();
            // Only the presence of the "sessionCookie" key matters here; its value is never read.
            if(resultList.ContainsKey("sessionCookie"))
            {
                result.BasedOnCookie = true;
            }

            FileInfo fileInfo = new FileInfo(smtpInfoPath);
            // The creation time of SessionInfos.xml is the start of the cookie timeout, so
            // rewriting the file in place does not extend it.
            result.CreationDate = fileInfo.CreationTime;

            return result;
        }
        private bool IsRemovable(
            sessionInfo Info)
        {
            if (Info.IsEmpty)
                return true;

            // A session not based on a cookie is removable only when the session service reports
            // state 0 for its id.
            if (!Info.BasedOnCookie)
            {
                DalnoVia.ISessionCom session = DalnoVia.SessionComFactory.GetClientSession();
                if (session.GetSessionState(Info.SessionId) == 0)
                {
                    return true;
                }
            }
            else
            {
                // A cookie session expires 6 hours after its info file was created, e.g. created
                // at 08:00, removable from 14:00 on.
                int comp = DateTime.Compare(Info.CreationDate.AddHours(SESSION_BASED_COOKIE_TIMEOUT_IN_HOUR), DateTime.Now);
                if (comp < 0)
                    return true;
            }
            return false;
        }

        private void CleanTemporarySubPopulation(string SessionDirectory)
        {
            IVirtualObjectCollection subPops = VirtualObjectFactory.GetCollection(SessionDirectory, "AV_Survey_SubPopulations");
            System.Collections.Generic.IEnumerator<IVirtualObject> enumerator = subPops.GetEnumerator();
            DorreVan.Analyse _Vista = null;
            // The control is fetched again only when the survey id changes, so consecutive entries
            // of the same survey share one control.
            int currentId = 0;
            while (enumerator.MoveNext())
            {
                if (currentId != enumerator.Current.SurveyId)
                {
                    currentId = enumerator.Current.SurveyId;
                    _Vista = AppContext.GetSyvonixVistaCtrl(currentId);
                }
                // When no control is returned for a survey, its sub-populations are skipped
                // without error.
                if (_Vista != null)
                {
                    _Vista.DeleteSubPopulation(enumerator.Current.Id);
                }
            }
        }
    }
    /// <summary>
    /// Collector qui s'occupe du portfolio
    /// </summary>
    public class PortfolioCollector: Collector
    {
        public PortfolioCollector()
            : base()
        {

        }
        public PortfolioCollector(  ICollector DecoratedCollector)
            : base()
        {
            New(DecoratedCollector);
        }
        protected override void DoCurrentCollect()
        {
            AppSettings appSettings = AppSettings.GetInstance();
            string userResourcesTemporaryFile = String.Format(
                "{0}UserResources\\TemporaryFiles\\",
                appSettings[AppSettings.eKey.PATHSyvonixVista]);
            if (!Directory.Exists(userResourcesTemporaryFile))
                return;
            string[] dirs = Directory.GetDirectories(userResourcesTemporaryFile);
            foreach (string dir in dirs)
            {
                string SessionResourcesDirectoryPath = dir + "\\";
                string PortfolioCachePath = SessionResourcesDirectoryPath + "pCache.xml";
                if (!File.Exists(PortfolioCachePath))
                    continue;
                CleanDirectory(SessionResourcesDirectoryPath, PortfolioCachePath);
            }
        }
        private void CleanDirectory(
                    string DirectoryPath,
                    string CacheFile)
        {
            // Mark-and-sweep over two passes: the first pass flags the cache, and the next pass
            // deletes the folder if the flag is still set.
            Analysis.UserData.ICachePortfolio cache = new Analysis.UserData.CachePortfolio(CacheFile);
            if (cache.IsRemovable)
            {
                // The flag is only set by this collector. Whether anything clears it between
                // passes cannot be seen from this code.
                FileIO.DeleteDirectory(DirectoryPath);
            }
            else
            {
                cache.IsRemovable = true;
                Analysis.UserData.CachePortfolio.SaveToDisk(cache, CacheFile);
            }
        }
    }

    /// <summary>
    /// Factory of Collector
    /// </summary>
    public sealed class CollectorFactory
    {
        /// <summary>
        /// Cette méthode retourne le collecteur final, à partir duquel chacunn des autres collecteurs a été créé
        /// cf pattern decorator.
        /// </summary>
        /// <returns>Le collecteur final</returns>
        public static ICollector GetMainCollector()
        {
            // Sessions are collected first, then portfolios. A folder that gains a pCache.xml
            // between the two steps is only flagged in this run.
            SessionsCollector collector = new SessionsCollector(new PortfolioCollector());
            return collector;
        }
    }
    public interface ICollector
    {
        void Collect();
    }
}
