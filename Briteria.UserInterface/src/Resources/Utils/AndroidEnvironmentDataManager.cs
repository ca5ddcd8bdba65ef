/*
 * Saves and loads service environment parameters in DBSyncServiceEnv.dat in the config folder.
 * Writing builds an EnvironmentParameters from current RRConfig and RRConstants values, encrypts
 * user name, password and device, serializes the object with BinaryFormatter and replaces the
 * file. Reading reverses this and decrypts those three fields, so both read paths give credentials
 * in plain form.
 */
using Briteria.UIEntities.Entities;
using Briteria.Utils;
using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Logger;

namespace Briteria.UserInterface.Resources.Utils
{
    public static class AndroidEnvironmentDataManager
    {
        /// <summary>
        /// A single shared instance, so the encryption at write time and the decryption at read
        /// time use the same AES setup.
        /// </summary>
        private static readonly AndroidEncryption crypt = new AndroidEncryption();

        public static void WriteServiceEnvironmentParam()
        {
            EnvironmentParameters NewServiceEnv = new EnvironmentParameters();
            NewServiceEnv.NewServiceEnvObject(RRConfig.LocalWebServiceUrl, RRConfig.RemoteWebServiceUrl, RRConfig.SessionToken, RRConstants.ServiceFileRootFolderPath, RRConstants.DocumentsRootFolderPath, RRConstants.ConfigFolderPath, RRConstants.FileAttachmentCachePATH, RRConstants.MaxCacheSizeForAttachment, string.Empty, crypt.EncryptString(RRConfig.UserName), crypt.EncryptString(RRConfig.UserPW), crypt.EncryptString(RRConfig.UserDevice), RRConstants.NotificationPort);
            if (File.Exists(Path.Combine(RRConstants.ConfigFolderPath, "DBSyncServiceEnv.dat")))
            {
                File.Delete(Path.Combine(RRConstants.ConfigFolderPath, "DBSyncServiceEnv.dat"));
            }
            // Serializes into memory first, so the file is written in one call from the finished
            // byte array.
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream fs = new MemoryStream();
           
            bf.Serialize(fs, NewServiceEnv);
            File.WriteAllBytes(Path.Combine(RRConstants.ConfigFolderPath, "DBSyncServiceEnv.dat"), fs.ToArray());
        }

        public static EnvironmentParameters ReadServiceEnvironmentParam(string ConfigFolderPath)
        {
            try
            {
                if (File.Exists(Path.Combine(ConfigFolderPath, "DBSyncServiceEnv.dat")))
                {
                    Logger.logger.log("ReadServiceEnvironmentParam", LogType.Info);
                    byte[] inputData = File.ReadAllBytes(Path.Combine(ConfigFolderPath, "DBSyncServiceEnv.dat"));
                    MemoryStream ms = new MemoryStream();
                    BinaryFormatter bf = new BinaryFormatter();
                    ms.Write(inputData, 0, inputData.Length);
                    // Rewinds after filling the stream, because Deserialize reads from the current
                    // position, which would otherwise be at the end.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    EnvironmentParameters envPar = (EnvironmentParameters)bf.Deserialize(ms);
                    envPar._password = crypt.DecryptString(envPar._password);
                    envPar._userDevice = crypt.DecryptString(envPar._userDevice);
                    envPar._userName = crypt.DecryptString(envPar._userName);
                    return envPar;
                }
                else
                {
                    // When there is no saved file but a local service URL is configured, the
                    // parameters are built from the live config instead. Credentials stay
                    // unencrypted here, matching what the file path returns after decryption.
                    if (!String.IsNullOrEmpty(RRConfig.LocalWebServiceUrl))
                    {
                        EnvironmentParameters NewServiceEnv = new EnvironmentParameters();
                        NewServiceEnv.NewServiceEnvObject(RRConfig.LocalWebServiceUrl, RRConfig.RemoteWebServiceUrl, RRConfig.SessionToken, RRConstants.ServiceFileRootFolderPath, RRConstants.DocumentsRootFolderPath, RRConstants.ConfigFolderPath, RRConstants.FileAttachmentCachePATH, RRConstants.MaxCacheSizeForAttachment, string.Empty, RRConfig.UserName, RRConfig.UserPW, RRConfig.UserDevice, RRConstants.NotificationPort);
                        return NewServiceEnv;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in reading, deserializing, casting or decrypting is logged and
                // returns null, which is the same result as having no file and no local URL.
                Logger.logger.log(e.Message, LogType.Error); return null;
            }
        }
    }
}
