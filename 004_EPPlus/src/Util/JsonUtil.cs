using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace EPPlus.Util
{
    /// <summary>
    /// Reads and writes JSON files; failures come back as a default value or false instead of as
    /// exceptions.
    /// </summary>
    static class JsonUtil
    {
        /// <summary>
        /// JsonファイルをオブジェクトTに変換
        /// </summary>
        /// <typeparam name="T">変換先のオブジェクトの型</typeparam>
        /// <param name="dstPath">jsonファイルのパス</param>
        /// <returns>変換成功時:変換jsonオブジェクト , 変換失敗時またはファイルがない:null</returns>
        public static T ParseJsonContents<T>(string dstPath)
        {
            T result;

            // ファイルが存在するか?
            if (File.Exists(dstPath))
            {
                try
                {
                    // Unknown JSON members are ignored here, so files that have extra fields still
                    // load.
                    result = ReadInformationJsonFile<T>(dstPath, MissingMemberHandling.Ignore);
                }
                catch
                {
                    // Any read or parse failure gives default(T), which for a reference type is
                    // the same null as a missing file.
                    result = default(T);
                }
            }
            else
            {
                result = default(T);
            }

            return result;
        }

        /// <summary>
        /// 情報断念のJsonファイルを読み込む
        /// </summary>
        /// <typeparam name="T">変換先のオブジェクトの型</typeparam>
        /// <param name="jsonFilePath">jsonファイルのパス</param>
        /// <param name="settings">mergeのオプション</param>
        /// <returns>読み込んだオブジェクト</returns>
        private static T ReadInformationJsonFile<T>(string jsonFilePath, MissingMemberHandling settings = MissingMemberHandling.Error)
        {
            return ReadJsonFile<T>(jsonFilePath, settings);
        }

        /// <summary>
        /// jsonファイルを読み込む
        /// </summary>
        /// <typeparam name="T">変換先のオブジェクトの型</typeparam>
        /// <param name="jsonFilePath">jsonファイルのパス</param>
        /// <param name="settings">mergeのオプション</param>
        /// <returns>読み込んだオブジェクト</returns>
        private static T ReadJsonFile<T>(string jsonFilePath, MissingMemberHandling settings = MissingMemberHandling.Error)
        {
            try
            {
                //ファイルが存在するかをチェック
                 if (!File.Exists(jsonFilePath))
                {
                    //ファイルが存在しない
                    throw new FileNotFoundException();
                }

                //ファイル読み込み
                StreamReader sReader = new StreamReader(jsonFilePath, Encoding.GetEncoding(Encoding.UTF8.BodyName));
                // If ReadToEnd throws, Close is skipped and the file handle stays open until the
                // reader is finalised.
                string result = sReader.ReadToEnd();
                sReader.Close();

                //jsonデータとして読み込み、オブジェクトTに変換
                return JsonConvert.DeserializeObject<T>(result, new JsonSerializerSettings
                {
                    MissingMemberHandling = settings
                });
            }
            catch (Exception)
            {
                //エラー発生時に捕捉しない
                throw;
            }
        }

        /// <summary>
        /// オブジェクトをjsonファイルに書き込む
        /// </summary>
        /// <typeparam name="T">変換対象オブジェクトの型</typeparam>
        /// <param name="jsonData">jsonファイルに出力するオブジェクト</param>
        /// <param name="outPutPath">jsonファイルを書き込むディレクトリパス</param>
        /// <param name="formatting">jsonファイルのフォーマット</param>
        /// <returns>true 成功,false 失敗</returns>
        public static bool WriteData<T>(T jsonData, string outPutPath, Formatting formatting = Formatting.Indented)
        {
            if (jsonData == null || outPutPath == null)
            {
                return false;
            }

            try
            {
                // The data is converted before the file is opened, so a failed conversion leaves
                // an existing file as it was.
                //ファイルに出力するデータ(リストを含んだクラスを文字列に変換)
                string outputData = JsonConvert.SerializeObject(jsonData, formatting);

                //バイト列に変換(UTF-8)
                byte[] outputDatabyte = Encoding.UTF8.GetBytes(outputData);

                //書き込みファイルを開く
                using (FileStream fs = new FileStream(outPutPath, FileMode.Create, FileAccess.Write))
                {
                    //データをバッファに出力
                    fs.Write(outputDatabyte, 0, outputDatabyte.Length);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// オブジェクトをjsonファイルに書き込む
        /// </summary>
        /// <typeparam name="T">変換対象オブジェクトの型</typeparam>
        /// <param name="jsonData">jsonファイルに出力するオブジェクト</param>
        /// <param name="outPutPath">jsonファイルを書き込むディレクトリパス</param>
        /// <param name="encoding">エンコード</param>
        /// <param name="formatting">jsonファイルのフォーマット</param>
        /// <returns>true 成功,false 失敗</returns>
        public static bool WriteData<T>(T jsonData, string outPutPath, Encoding encoding, Formatting formatting = Formatting.Indented)
        {
            if (jsonData == null || outPutPath == null)
            {
                return false;
            }

            try
            {
                // The data is converted before the file is opened, so a failed conversion leaves
                // an existing file as it was.
                //ファイルに出力するデータ(リストを含んだクラスを文字列に変換)
                string outputData = JsonConvert.SerializeObject(jsonData, formatting);

                //バイト列に変換
                byte[] outputDatabyte = encoding.GetBytes(outputData);

                //書き込みファイルを開く
                using (FileStream fs = new FileStream(outPutPath, FileMode.Create, FileAccess.Write))
                {
                    //データをバッファに出力
                    fs.Write(outputDatabyte, 0, outputDatabyte.Length);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
