using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MoreMountains.Tools;

namespace SelveRa.EvbeLia
{
    /// <summary>
    /// Class that handles and manages the different type of saves with all the classes for the levels and the campaigns
    /// </summary>
    public class FileManagement : MonoBehaviour
    {
        public const string LEVEL_SAVE_FILE = "/LevelSave.save";/*! Path to save the level on a file */
        public const string CAMPAIGN_SAVE_FILE = "/CampaignSave.save"; /*! Path to save the campaign on a file */
        public const string GENERAL_SAVE_FILE = "/GeneralSave.save"; /*! Path to save the settings on a file */

        public const string LEVEL_FILE_VERSION = "0.0.8"; /*!< Content compatibility level */
        public const string CAMPAIGN_FILE_VERSION = "0.0.1"; /*!< Content compatibility campaign */
        public const string GENERAL_FILE_VERSION = "0.1.3"; /*!< Content compatibility general */

        [NonSerialized] public LevelSave LevelSaveData; /*!< Instance of the LevelSave class for this game */
        [NonSerialized] public CampaignSave CampaignSaveData; /*!< Instance of the CampaignSave class for this game */
        [NonSerialized] public GeneralSave GeneralSaveData; /*!< Instance of the GeneralSave class for this game */

        private string _pathDirectoryFiles = ""; /*!< Path generated with the global path + the save file name + the slots index */
        private Thread _IOThread;
        private Semaphore _semaphoreThread;
        private int _threadWaiting; //we need this value if multiple save calls are done

        private Coroutine _hideLoadSaveCoroutine;
        #region Unity Methods
        //Init variables de la clase
        private void Awake()
        {
            _pathDirectoryFiles = Application.persistentDataPath;
            LevelSaveData = null;
            GeneralSaveData = null;
            CampaignSaveData = null;

            _semaphoreThread = new Semaphore(1, 1);
            _threadWaiting = 0;

            _hideLoadSaveCoroutine = null;
        }

        #endregion

        #region Level File Methods
        public void CreateLevelFile(string checkpointID, List<string> scenePaths, bool saveImmidiatly = false)
        {
            LevelSave levelSave = new LevelSave();
            levelSave.CheckpointUUID = checkpointID;
            levelSave.activeScenesPaths.AddRange(scenePaths);
            LevelSaveData = levelSave;

            if (saveImmidiatly)
            {
                SaveLevelFile();
            }
        }

        public void DeleteLevelFile()
        {
            DeleteFile(_pathDirectoryFiles + LEVEL_SAVE_FILE);
        }

        /* Method that save the level data from LevelSaveData instance variable to File.*/
        public void SaveLevelFile()
        {
            LevelSave levelSaveData = LevelSaveData.GetClone();

            if (UIManager.Instance != null)
            {
                UIManager.Instance.ShowLoadSaveIcon();
            }

            _IOThread = new Thread(() => SaveOnFile(_pathDirectoryFiles + LEVEL_SAVE_FILE, levelSaveData));
            _threadWaiting++;
            _IOThread.Start();

            if (_hideLoadSaveCoroutine == null)
            {
                _hideLoadSaveCoroutine = StartCoroutine(HideSaveLoadIcon());
            }
        }

        /*! Method that save the level data from File to LevelSaveData instance variable.*/
        public void LoadLevelFile()
        {
            object obj = LoadFromFile(_pathDirectoryFiles + LEVEL_SAVE_FILE);

            if (obj == null)
            {
                Debug.Log("No level file found.");
            }

            try
            {
                LevelSaveData = (LevelSave)obj;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error on opening level file: " + e.Message);
                LevelSaveData = null;
            }

            //Check if the file version is compatible
            if (LevelSaveData != null && LevelSaveData.FileVersion != LEVEL_FILE_VERSION)
            {
                LevelSaveData = null;
            }
        }
        #endregion

        #region Campaign File Methods

        public void CreateCampaignFile(bool saveImmidiatly = false)
        {
            CampaignSave campaignSave = new CampaignSave();
            CampaignSaveData = campaignSave;

            if (saveImmidiatly)
            {
                SaveCampaignFile();
            }
        }

        public void DeleteCampaignFile()
        {
            DeleteFile(_pathDirectoryFiles + CAMPAIGN_SAVE_FILE);
        }

        /* Method that save the campaign data from CampaignSaveData instance variable to File.*/
        public void SaveCampaignFile()
        {
            CampaignSave campaignSaveData = CampaignSaveData.GetClone();

            if (UIManager.Instance != null)
            {
                UIManager.Instance.ShowLoadSaveIcon();
            }

            _IOThread = new Thread(() => SaveOnFile(_pathDirectoryFiles + CAMPAIGN_SAVE_FILE, campaignSaveData));
            _threadWaiting++;
            _IOThread.Start();

            if (_hideLoadSaveCoroutine == null)
            {
                _hideLoadSaveCoroutine = StartCoroutine(HideSaveLoadIcon());
            }
        }

        /*! Method that save the campaign data from File to CampaignSaveData instance variable.*/
        public void LoadCampaignFile()
        {

            object obj = LoadFromFile(_pathDirectoryFiles + CAMPAIGN_SAVE_FILE);

            if (obj == null)
            {
                Debug.Log("No campaign file found.");
            }
            try
            {
                CampaignSaveData = (CampaignSave)obj;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error on opening campaign file: " + e.Message);
                CampaignSaveData = null;
            }

            //Check if the file version is compatible
            if (CampaignSaveData != null && CampaignSaveData.FileVersion != CAMPAIGN_FILE_VERSION)
            {
                CampaignSaveData = null;
            }
        }

        #endregion

        #region General Save Files Methods
        public void CreateGeneralFile(bool saveImmidiatly = false)
        {
            GeneralSave generalSave = new GeneralSave();
            GeneralSaveData = generalSave;

            if (saveImmidiatly)
            {
                SaveGeneralFile();
            }
        }

        public void DeleteGeneralFile()
        {
            DeleteFile(_pathDirectoryFiles + GENERAL_SAVE_FILE);
        }

        /* Method that save the general data from GeneralSaveData instance variable to File*/
        public void SaveGeneralFile()
        {
            GeneralSave generalSaveData = GeneralSaveData.GetClone();

            //Show load save icon only if the UIManager is initialized. 
            //When we save the data in the settings of the main menu, the UIManager is not initialized
            if (UIManager.Instance != null)
            {
                UIManager.Instance.ShowLoadSaveIcon();
            }

            _IOThread = new Thread(() => SaveOnFile(_pathDirectoryFiles + GENERAL_SAVE_FILE, generalSaveData));
            _threadWaiting++;
            _IOThread.Start();

            if (_hideLoadSaveCoroutine == null)
            {
                _hideLoadSaveCoroutine = StartCoroutine(HideSaveLoadIcon());
            }
        }

        /*! Method that save the game settings from File to GeneralSaveData instance variable.*/
        public void LoadGeneralFile()
        {
            object obj = LoadFromFile(_pathDirectoryFiles + GENERAL_SAVE_FILE);

            if (obj == null)
            {
                Debug.Log("No general file found.");
            }
            try
            {
                GeneralSaveData = (GeneralSave)obj;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error on opening general file: " + e.Message);
                GeneralSaveData = null;
            }

            //Check if the file version is compatible
            if (GeneralSaveData != null && GeneralSaveData.FileVersion != GENERAL_FILE_VERSION)
            {
                GeneralSaveData = null;
            }
        }
        #endregion

        #region Private Methods
        private void SaveOnFile(string path, object data)
        {
            BinaryFormatter formatter = new BinaryFormatter();

            //wait so this thread is the only one
            _semaphoreThread.WaitOne();

            //open the file
            try
            {
                FileStream stream = File.Create(path);

                //write the data in the file
                formatter.Serialize(stream, data);

                //close the file
                stream.Close();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error in saving " + path + ": " + e.Message);
            }

            //let another thread take the semaphore, if we want to save now
            _semaphoreThread.Release();

            //set the number of threads waiting to zero
            _threadWaiting = 0;
        }

        private object LoadFromFile(string path)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new SaveTypesBinder();
            object obj = null;

            //open the file
            if (File.Exists(path) == true)
            {
                try
                {
                    FileStream stream = File.Open(path, FileMode.Open);

                    //load the data from the file
                    obj = formatter.Deserialize(stream);

                    //close the file
                    stream.Close();
                }
                catch (Exception)
                {
                    return obj;
                }
            }
            else
            {
                return obj;
            }
            return obj;
        }

        /// <summary>
        /// Lets a save file name only this game's own types and the plain values and collections
        /// that the saves hold, so a changed file cannot make an object of any other type.
        /// </summary>
        private sealed class SaveTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsSaveType(type))
                {
                    throw new SerializationException("Type not allowed in a save file: " + typeName);
                }
                return type;
            }

            private static bool IsSaveType(Type type)
            {
                if (type.IsArray)
                {
                    return IsSaveType(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    // A dictionary is stored as its key-value pairs and its default comparer, the
                    // generic comparer of its key type.
                    Type definition = type.GetGenericTypeDefinition();
                    return (definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(KeyValuePair<,>)
                            || definition == EqualityComparer<Guid>.Default.GetType().GetGenericTypeDefinition())
                           && Array.TrueForAll(type.GetGenericArguments(), IsSaveType);
                }
                return type.Assembly == typeof(FileManagement).Assembly || type.IsPrimitive || type == typeof(string) || type == typeof(Guid);
            }
        }

        /* Coroutine to hidde the SaveLoadIcon when the data are saved on file*/
        private IEnumerator HideSaveLoadIcon()
        {
            //wait until all threads terminate
            while (_threadWaiting > 0)
            {
                yield return null;
            }

            yield return null;

            //hide the UIManager icon for waiting data saved in background
            if (UIManager.Instance != null)
            {
                UIManager.Instance.HideLoadSaveIcon();
            }
            _hideLoadSaveCoroutine = null;
        }

        /* Method that see if the path file exists or not and if so, delete it*/
        private void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        #endregion


    }

}
