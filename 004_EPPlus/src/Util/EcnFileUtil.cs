/*
 * Moves address-book records between the local database and CSV files. Export pulls each stored
 * address lazily through ReadDatabase as a header-to-value dictionary, and WriteCsvFromDatabase
 * writes those values in the column order of SENDEE_CSV_HEADERS. Import parses the CSV lazily with
 * ParseSendeeCsv. It tries UTF-8 first and re-parses as Shift-JIS when no first-row header equals
 * a name in the JSON header definition file. CreateDatabaseAddress then maps each row to an entity
 * through the GetValue and GetHagakiKitAddress lookups, truncating fields with Cut. Header names
 * are matched loosely, with whitespace removed and, in GetValue, full-width and half-width
 * characters treated as equal, so differently formatted headers still map onto the same fields.
 */
using CsvHelper;
using CsvHelper.Configuration;
using EPPlus.Data;
using EPPlus.Dialog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EPPlus.Util
{
    /// <summary>
    /// ファイル(.ecn)入出力ユーティリティです。
    /// </summary>
    internal static class EcnFileUtil
    {
        /// <summary>
        /// 宛名ヘッダ定義ファイルのパス
        /// </summary>
        private static readonly string AddressHeaderFilePath = "Resources\\AddressHeader.json";
        /// <summary>
        /// 空白を示す正規表現
        /// </summary>
        private static readonly Regex spaceRegex = new Regex(@"[\s　]");
        /// <summary>
        /// 姓csvヘッダ
        /// </summary>
        private static readonly string FAMILY_NAME_CSV_HEADER = "姓";
        /// <summary>
        /// 名csvヘッダ
        /// </summary>
        private static readonly string FIRST_NAME_CSV_HEADER = "名";
        /// <summary>
        /// フリガナcsvヘッダ
        /// </summary>
        private static readonly string FURIGANA_CSV_HEADER = "フリガナ";
        /// <summary>
        /// 敬称csvヘッダ
        /// </summary>
        private static readonly string HONORIFIC_CSV_HEADER = "敬称";
        /// <summary>
        /// 郵便番号csvヘッダ
        /// </summary>
        private static readonly string POSTCODE_CSV_HEADER = "自宅 7桁〒";
        /// <summary>
        /// 住所1csvヘッダ
        /// </summary>
        private static readonly string ADDRESS_1_CSV_HEADER = "住所１";
        /// <summary>
        /// 住所2csvヘッダ
        /// </summary>
        private static readonly string ADDRESS_2_CSV_HEADER = "住所２";
        /// <summary>
        /// 会社名csvヘッダ
        /// </summary>
        private static readonly string COMPANY_NAME_CSV_HEADER = "会社名";
        /// <summary>
        /// 会社名(カラリオプリント需要向け)csvヘッダ
        /// </summary>
        private static readonly string COMPANY_COLORIO_NAME_CSV_HEADER = "会社名_カラリオ";
        /// <summary>
        /// 部署名csvヘッダ
        /// </summary>
        private static readonly string DEPARTMENT_NAME_CSV_HEADER = "部署名";
        /// <summary>
        /// 部署名(カラリオプリント需要向け)csvヘッダ
        /// </summary>
        private static readonly string DEPARTMENT_COLORIO_NAME_CSV_HEADER = "部署名_カラリオ";
        /// <summary>
        /// 役職名csvヘッダ
        /// </summary>
        private static readonly string POSITION_NAME_CSV_HEADER = "役職名";
        /// <summary>
        /// 役職名(カラリオプリント需要向け)csvヘッダ
        /// </summary>
        private static readonly string POSITION_COLORIO_NAME_CSV_HEADER = "役職名_カラリオ";
        /// <summary>
        /// 年1_カラリオ
        /// </summary>
        private static readonly string YEAR_1_COLORIO_CSV_HEADER = "年1_カラリオ";
        /// <summary>
        /// 年1(喪中)_カラリオ
        /// </summary>
        private static readonly string YEAR_1_MOURNING_COLORIO_CSV_HEADER = "年1(喪中)_カラリオ";
        /// <summary>
        /// 年1(送済)_カラリオ
        /// </summary>
        private static readonly string YEAR_1_SENT_COLORIO_CSV_HEADER = "年1(送済)_カラリオ";
        /// <summary>
        /// 年1(受領)_カラリオ
        /// </summary>
        private static readonly string YEAR_1_RECEIPT_COLORIO_CSV_HEADER = "年1(受領)_カラリオ";
        /// <summary>
        /// 年2_カラリオ
        /// </summary>
        private static readonly string YEAR_2_COLORIO_CSV_HEADER = "年2_カラリオ";
        /// <summary>
        /// 年2(喪中)_カラリオ
        /// </summary>
        private static readonly string YEAR_2_MOURNING_COLORIO_CSV_HEADER = "年2(喪中)_カラリオ";
        /// <summary>
        /// 年2(送済)_カラリオ
        /// </summary>
        private static readonly string YEAR_2_SENT_COLORIO_CSV_HEADER = "年2(送済)_カラリオ";
        /// <summary>
        /// 印刷履歴　0:未印刷,1:印刷済みCsvヘッダ
        /// </summary>
        private static readonly string PRINT_LOG_CSV_HEADER = "印刷履歴";
        /// <summary>
        /// 連名の姓csvヘッダ
        /// </summary>
        private static readonly string[] JOINT_FAMILYNAME_CSV_HEADERS = new string[]
        {
            "連姓1",
            "連姓2",
            "連姓3",
            "連姓4",
            "連姓5",
        };
        /// <summary>
        /// 連名の名csvヘッダ
        /// </summary>
        private static readonly string[] JOINT_NAME_CSV_HEADERS = new string[]
        {
            "連名1",
            "連名2",
            "連名3",
            "連名4",
            "連名5",
        };
        /// <summary>
        /// 連名の敬称csvヘッダ
        /// </summary>
        private static readonly string[] JOINT_NAME_HONORIFIC_CSV_HEADERS = new string[]
        {
            "敬称(連名１)",
            "敬称(連名２)",
            "敬称(連名３)",
            "敬称(連名４)",
            "敬称(連名５)",
        };
        /// <summary>
        /// 宛名リストのcsvヘッダ
        /// </summary>
        private static readonly string[] SENDEE_CSV_HEADERS = new string[]
        {
            FAMILY_NAME_CSV_HEADER,
            FIRST_NAME_CSV_HEADER,
            FURIGANA_CSV_HEADER,
            HONORIFIC_CSV_HEADER,
            POSTCODE_CSV_HEADER,
            ADDRESS_1_CSV_HEADER,
            ADDRESS_2_CSV_HEADER,
            COMPANY_COLORIO_NAME_CSV_HEADER,
            DEPARTMENT_COLORIO_NAME_CSV_HEADER,
            POSITION_COLORIO_NAME_CSV_HEADER,
            YEAR_1_COLORIO_CSV_HEADER,
            YEAR_1_MOURNING_COLORIO_CSV_HEADER,
            YEAR_1_SENT_COLORIO_CSV_HEADER,
            YEAR_1_RECEIPT_COLORIO_CSV_HEADER,
            YEAR_2_COLORIO_CSV_HEADER,
            YEAR_2_MOURNING_COLORIO_CSV_HEADER,
            YEAR_2_SENT_COLORIO_CSV_HEADER,
            PRINT_LOG_CSV_HEADER,
            JOINT_FAMILYNAME_CSV_HEADERS[0],
            JOINT_FAMILYNAME_CSV_HEADERS[1],
            JOINT_FAMILYNAME_CSV_HEADERS[2],
            JOINT_FAMILYNAME_CSV_HEADERS[3],
            JOINT_FAMILYNAME_CSV_HEADERS[4],
            JOINT_NAME_CSV_HEADERS[0],
            JOINT_NAME_CSV_HEADERS[1],
            JOINT_NAME_CSV_HEADERS[2],
            JOINT_NAME_CSV_HEADERS[3],
            JOINT_NAME_CSV_HEADERS[4],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[0],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[1],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[2],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[3],
            JOINT_NAME_HONORIFIC_CSV_HEADERS[4]
        };
        /// <summary>
        /// data.dbから宛名リストを読み込み、辞書型のイテレータで取得します。
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<Dictionary<string, string>> ReadDatabase()
        {
            // Because this method is an iterator, the context stays open while the caller
            // enumerates and is disposed only when the caller's foreach ends or its enumerator is
            // disposed.
            using (var db = AddressContext3.Create())
            {
                // Entities are read as the caller pulls each dictionary, one dictionary per stored
                // address.
                foreach (var databaseAddress in db.Addresses)
                {
                    // Company, department and position are stored under the suffixed export
                    // headers rather than the plain ones. On import, the string overload of
                    // GetValue still finds them, because the suffixed header text contains
                    // COMPANY_NAME_CSV_HEADER and the others as substrings.
                    var dictionary = new Dictionary<string, string>
                    {
                        { FAMILY_NAME_CSV_HEADER, databaseAddress.Sendee.FamilyName },
                        { FIRST_NAME_CSV_HEADER, databaseAddress.Sendee.FirstName },
                        { FURIGANA_CSV_HEADER, databaseAddress.Sendee.NameFurigana },
                        { HONORIFIC_CSV_HEADER, databaseAddress.Sendee.Honorific },
                        { COMPANY_COLORIO_NAME_CSV_HEADER, databaseAddress.Sendee.CompanyName },
                        { DEPARTMENT_COLORIO_NAME_CSV_HEADER, databaseAddress.Sendee.DepartmentName },
                        { POSITION_COLORIO_NAME_CSV_HEADER, databaseAddress.Sendee.PositionName },
                        { ADDRESS_1_CSV_HEADER, databaseAddress.Address1 },
                        { ADDRESS_2_CSV_HEADER, databaseAddress.Address2 },
                        { POSTCODE_CSV_HEADER, databaseAddress.Postcode }
                    };
                    // The enum is written as its integer value, which CreateDatabaseAddress turns
                    // back into a PrintLog with Int32.Parse.
                    dictionary.Add(PRINT_LOG_CSV_HEADER, ((int)databaseAddress.PrintLog).ToString());

                    // Zip stops at the shorter sequence, so at most five joint names are exported.
                    // With fewer, the remaining keys stay absent; for example, two joint names
                    // fill only 連姓1 and 連姓2.
                    foreach (var item in databaseAddress.JointNames2.Zip(JOINT_FAMILYNAME_CSV_HEADERS, (jointName2, csvHeader) =>
                    {
                        return new KeyValuePair<string, DatabaseJointName2>(csvHeader, jointName2);
                    }))
                    {
                        // Assigns by indexer, so each header key is set once per joint-name
                        // position.
                        dictionary[item.Key] = item.Value.FamilyName;
                    }
                    // Same positional pairing, for joint first names going into the 連名n columns.
                    foreach (var item in databaseAddress.JointNames2.Zip(JOINT_NAME_CSV_HEADERS, (jointName2, csvHeader) =>
                    {
                        return new KeyValuePair<string, DatabaseJointName2>(csvHeader, jointName2);
                    }))
                    {
                        dictionary[item.Key] = item.Value.FirstName;
                    }
                    // Joint honorifics go into the 敬称(連名n) columns by the same position.
                    foreach (var item in databaseAddress.JointNames2.Zip(JOINT_NAME_HONORIFIC_CSV_HEADERS, (jointName2, csvHeader) =>
                    {
                        return new KeyValuePair<string, DatabaseJointName2>(csvHeader, jointName2);
                    }))
                    {
                        dictionary[item.Key] = item.Value.Honorific;
                    }

                    // Execution pauses here with the database context still open until the caller
                    // asks for the next record.
                    yield return dictionary;
                }
            }
        }
        /// <summary>
        /// data.dbからcsvを出力します。
        /// </summary>
        /// <param name="csvPath">出力するcsvパス</param>
        /// <param name="encoding">csvの文字の形式</param>
        public static void WriteCsvFromDatabase(string csvPath, Encoding encoding)
        {
            // Nothing is read yet; the database query runs when the loop below starts enumerating.
            var sendees = ReadDatabase();
            // Passing false overwrites an existing file instead of appending to it.
            using (var sw = new StreamWriter(csvPath, false, encoding))
            {
                using (var writer = new CsvWriter(sw))
                {
                    // The header row is written first, always with every column in
                    // SENDEE_CSV_HEADERS, even when the database holds no addresses.
                    foreach (var csvHeader in SENDEE_CSV_HEADERS)
                    {
                        writer.WriteField(csvHeader);
                    }
                    writer.NextRecord();

                    // Each iteration pulls one address from the database through the ReadDatabase
                    // iterator.
                    foreach (var sendee in sendees)
                    {
                        foreach (var csvHeader in SENDEE_CSV_HEADERS)
                        {
                            // Columns that ReadDatabase never fills, such as the year columns, and
                            // joint-name slots beyond the stored count are written as empty
                            // fields. This keeps every row at the same column count as the header.
                            if (sendee.ContainsKey(csvHeader))
                            {
                                writer.WriteField(sendee[csvHeader]);
                            }
                            else
                            {
                                writer.WriteField(string.Empty);
                            }
                        }
                        writer.NextRecord();
                    }
                }
            }
        }
        /// <summary>
        /// 指定したcsvファイルをdata.dbへ書き込みます。
        /// </summary>
        /// <param name="csvPath">書き込むcsvファイルのパス</param>
        /// <returns>true：成功、false：失敗</returns>
        public static bool WriteDatabaseFromCsv(string csvPath)
        {
            // ParseSendeeCsv is lazy. Any, First and the foreach below each start a fresh
            // enumeration that reopens and re-parses the file from its start.
            var sendees = ParseSendeeCsv(csvPath, Encoding.UTF8);
            // The dictionaries are produced only from rows after the header, so a file with no
            // data rows (an empty book's export) has nothing to import.
            if (!sendees.Any())
            {
                // An import with no data rows is reported as success without opening the database.
                return true;
            }
            // Only the keys of the first row are checked.
            if (!IsValidEncoding(sendees.First().Select(pair => pair.Key)))
            {
                // EncodeをShift-JISに変更して再取得
                sendees = ParseSendeeCsv(csvPath, Encoding.GetEncoding("shift_jis"));

                // 再取得して、なお有効な値がなかったら終了
                if (!IsValidEncoding(sendees.First().Select(pair => pair.Key)))
                {
                    // False is returned only when neither UTF-8 nor Shift-JIS decoding yields a
                    // first-row header found in the definition file. In that case the database is
                    // not touched.
                    return false;
                }
            }

            // 指定したcsvファイルからdata.dbへ書き込み
            using (var db = AddressContext3.Create())
            {
                // This enumeration re-reads the file with whichever encoding passed the check
                // above.
                foreach (var sendee in sendees)
                {
                    // Every parsed row becomes an entity. Fields whose headers match nothing end
                    // up empty, null or defaulted, depending on the lookup used.
                    var databaseAddress = CreateDatabaseAddress(sendee);
                    // A row is skipped only when both the family and first name are empty after
                    // splitting and truncation. A row with just one of them is still imported.
                    if (string.IsNullOrEmpty(databaseAddress.Sendee?.FamilyName))
                    {
                        if (string.IsNullOrEmpty(databaseAddress.Sendee?.FirstName))
                        {
                            continue;
                        }
                    }
                    // Added entities are only tracked by the context until SaveChanges below
                    // writes them.
                    db.Addresses.Add(databaseAddress);
                }

                // All rows are saved in one SaveChanges call. An exception while building any row,
                // such as a bad print-history number, ends the import before anything is saved.
                db.SaveChanges();
            }
            return true;
        }
        /// <summary>
        /// 指定した宛名情報リストが有効な形式かを返します。
        /// </summary>
        /// <param name="importFileCsvheaderNames">宛名情報リスト</param>
        /// <returns>true・・・有効な形式である。　false・・・無効な形式である。 </returns>
        private static bool IsValidEncoding(IEnumerable<string> importFileCsvheaderNames)
        {
            // Flattens every header-name array from the definition file into one sequence,
            // whichever field each array belongs to.
            var ecnOtherCompanyCsvHeaderNames = LoadOtherCompanyCsvHeaderNames(AddressHeaderFilePath)
                .SelectMany(pair => pair.Value, (pair, headerName) => headerName);
            // Intersect uses plain ordinal string equality, so unlike GetValue it ignores neither
            // whitespace nor width; a first-row key must equal a defined name exactly. Text
            // decoded with the wrong encoding turns Japanese headers into other characters that
            // match none of the defined names.
            var intersectHeaderNames = importFileCsvheaderNames.Intersect(ecnOtherCompanyCsvHeaderNames);

            // 積集合が1つでもあれば、有効な形式とする。
            return intersectHeaderNames.Any();
        }
        /// <summary>
        /// Builds one entity from a parsed CSV row. Every JSON key indexed below must exist in the
        /// definition file, or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        private static DatabaseAddress3 CreateDatabaseAddress(Dictionary<string, string> dictionary)
        {
            // The JSON file is reopened and parsed on every call, which means once per imported
            // row.
            var ecnOtherCompanyCsvHeaderNames = LoadOtherCompanyCsvHeaderNames(AddressHeaderFilePath);

            // 宛名情報は最大文字数にNullを指定しても、指定の最大文字数まで使われる。文字数オーバーはデータ破損を起こす可能性があるために、「Cut」関数を使用して文字数指定した上で、呼び出し側で最大文字数を指定する。
            // 姓名
            var familyName = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["familyName"])?.Trim();
            var name = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["firstName"])?.Trim();
            // The combined name column is consulted only when both the separate family and first
            // name columns are empty.
            if (string.IsNullOrEmpty(familyName) && string.IsNullOrEmpty(name))
            {
                var fullName = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["name"])?.Trim();
                // Splits at the first whitespace, ASCII or ideographic, into at most two parts. "A
                // B" gives A and B, "A B C" gives A and "B C", and "A" alone gives A with a null
                // first name.
                var pair = spaceRegex.Split(fullName, 2);
                familyName = pair.ElementAtOrDefault(0)?.Trim();
                name = pair.ElementAtOrDefault(1)?.Trim();
            }
            // Names are cut to 10 characters; Cut passes null through unchanged.
            familyName = Cut(familyName, 10);
            name = Cut(name, 10);

            // 連名1
            var jointFamilyName1 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointFamilyName1"])?.Trim();
            var jointName1 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointName1"])?.Trim();
            // A joint name is split only when its family-name column is empty and the name itself
            // is not.
            if (string.IsNullOrEmpty(jointFamilyName1) && !string.IsNullOrEmpty(jointName1))
            {
                var result = jointName1;
                var pair = spaceRegex.Split(result, 2);
                // Without whitespace the split returns one part, so a single word such as "A"
                // stays the joint first name and the family name stays empty.
                if (pair.Length == 2)
                {
                    jointFamilyName1 = pair.ElementAtOrDefault(0)?.Trim();
                    jointName1 = pair.ElementAtOrDefault(1)?.Trim();
                }
            }
            jointFamilyName1 = Cut(jointFamilyName1, 10);
            jointName1 = Cut(jointName1, 10);

            // 連名2
            var jointFamilyName2 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointFamilyName2"])?.Trim();
            var jointName2 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointName2"])?.Trim();
            // Same split rule as joint name 1.
            if (string.IsNullOrEmpty(jointFamilyName2) && !string.IsNullOrEmpty(jointName2))
            {
                var result = jointName2;
                var pair = spaceRegex.Split(result, 2);
                if (pair.Length == 2)
                {
                    jointFamilyName2 = pair.ElementAtOrDefault(0)?.Trim();
                    jointName2 = pair.ElementAtOrDefault(1)?.Trim();
                }
            }
            jointFamilyName2 = Cut(jointFamilyName2, 10);
            jointName2 = Cut(jointName2, 10);

            // 連名3
            var jointFamilyName3 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointFamilyName3"])?.Trim();
            var jointName3 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointName3"])?.Trim();
            // Same split rule as joint name 1.
            if (string.IsNullOrEmpty(jointFamilyName3) && !string.IsNullOrEmpty(jointName3))
            {
                var result = jointName3;
                var pair = spaceRegex.Split(result, 2);
                if (pair.Length == 2)
                {
                    jointFamilyName3 = pair.ElementAtOrDefault(0)?.Trim();
                    jointName3 = pair.ElementAtOrDefault(1)?.Trim();
                }
            }
            jointFamilyName3 = Cut(jointFamilyName3, 10);
            jointName3 = Cut(jointName3, 10);

            // 連名4
            var jointFamilyName4 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointFamilyName4"])?.Trim();
            var jointName4 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointName4"])?.Trim();
            // Same split rule as joint name 1.
            if (string.IsNullOrEmpty(jointFamilyName4) && !string.IsNullOrEmpty(jointName4))
            {
                var result = jointName4;
                var pair = spaceRegex.Split(result, 2);
                if (pair.Length == 2)
                {
                    jointFamilyName4 = pair.ElementAtOrDefault(0)?.Trim();
                    jointName4 = pair.ElementAtOrDefault(1)?.Trim();
                }
            }
            jointFamilyName4 = Cut(jointFamilyName4, 10);
            jointName4 = Cut(jointName4, 10);

            // 連名5
            var jointFamilyName5 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointFamilyName5"])?.Trim();
            var jointName5 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["jointName5"])?.Trim();
            // Same split rule as joint name 1.
            if (string.IsNullOrEmpty(jointFamilyName5) && !string.IsNullOrEmpty(jointName5))
            {
                var result = jointName5;
                var pair = spaceRegex.Split(result, 2);
                if (pair.Length == 2)
                {
                    jointFamilyName5 = pair.ElementAtOrDefault(0)?.Trim();
                    jointName5 = pair.ElementAtOrDefault(1)?.Trim();
                }
            }
            jointFamilyName5 = Cut(jointFamilyName5, 10);
            jointName5 = Cut(jointName5, 10);

            // 郵便番号
            var postcode = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["postcode"]);
            // GetValue returns string.Empty rather than null when no header matches, so an absent
            // postcode also passes through here as empty.
            if (postcode != null)
            {
                // Every non-digit is removed before the 7-character cut, so "123-4567" becomes
                // 1234567. In .NET, \d also matches full-width digits, which are kept as they are.
                postcode = Regex.Replace(postcode, @"[^\d]", "");
                postcode = Cut(postcode, 7);
            }

            // 印刷履歴
            var printLog = PrintLog.None;
            // This uses the string overload, which matches any CSV key containing 印刷履歴 and yields
            // null when none does.
            if (!String.IsNullOrEmpty(GetValue(dictionary, PRINT_LOG_CSV_HEADER)))
            {
                // A non-numeric value makes Int32.Parse throw FormatException, which aborts the
                // whole import. Any integer that parses is cast to PrintLog as is.
                printLog = (PrintLog)Int32.Parse(GetValue(dictionary, PRINT_LOG_CSV_HEADER));
            }

            // 宛名はがきキット　住所フォーマット
            var address1 = GetHagakiKitAddress(dictionary, ecnOtherCompanyCsvHeaderNames["addressHagakiKit"], 30);
            // The combined address parts take priority; the single address1 column is used only
            // when they produce nothing but whitespace.
            if (string.IsNullOrWhiteSpace(address1))
            {
                address1 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["address1"], 30);
            }
            var address2 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["address2"], 30);
            var address3 = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["address3"], 30);

            // Address2 joins address2 and address3 after each was cut to 30 characters. Company,
            // department and position use fixed plain headers through the substring-matching
            // overload instead of the JSON definitions.
            return new DatabaseAddress3
            {
                Sendee = new DatabaseSendee
                {
                    FamilyName = familyName,
                    FirstName = name,
                    NameFurigana = GetValue(dictionary, ecnOtherCompanyCsvHeaderNames["nameKana"], 30),
                    Honorific = GetHonorific(dictionary, ecnOtherCompanyCsvHeaderNames["nameTitle"]),
                    CompanyName = GetValue(dictionary, COMPANY_NAME_CSV_HEADER, 50),
                    DepartmentName = GetValue(dictionary, DEPARTMENT_NAME_CSV_HEADER, 50),
                    PositionName = GetValue(dictionary, POSITION_NAME_CSV_HEADER, 50)
                },
                Postcode = postcode,
                Address1 = address1,
                Address2 = address2 + address3,

                JointNames2 = new DatabaseJointName2[]
                {
                    new DatabaseJointName2
                    {
                        // Five joint-name entries are always created, even when empty, matching
                        // the five slots per header array used on export.
                        FamilyName = jointFamilyName1,
                        FirstName = jointName1,
                        Honorific = GetHonorific(dictionary, ecnOtherCompanyCsvHeaderNames["jointName1Title"])
                    },
                    new DatabaseJointName2
                    {
                        FamilyName = jointFamilyName2,
                        FirstName = jointName2,
                        Honorific = GetHonorific(dictionary, ecnOtherCompanyCsvHeaderNames["jointName2Title"])
                    },
                    new DatabaseJointName2
                    {
                        FamilyName = jointFamilyName3,
                        FirstName = jointName3,
                        Honorific = GetHonorific(dictionary, ecnOtherCompanyCsvHeaderNames["jointName3Title"])
                    },
                    new DatabaseJointName2
                    {
                        FamilyName = jointFamilyName4,
                        FirstName = jointName4,
                        Honorific = GetHonorific(dictionary, ecnOtherCompanyCsvHeaderNames["jointName4Title"])
                    },
                    new DatabaseJointName2
                    {
                        FamilyName = jointFamilyName5,
                        FirstName = jointName5,
                        Honorific = GetHonorific(dictionary, ecnOtherCompanyCsvHeaderNames["jointName5Title"])
                    }
                },
                PrintLog = printLog,
            };
        }
        private static string GetHonorific(Dictionary<string, string> dictionary, IEnumerable<string> headerNames)
        {
            var honorific = GetValue(dictionary, headerNames);
            var honorifics = SendeeEditDialog.Honorifics;
            // Only a value found exactly in SendeeEditDialog.Honorifics is kept. Anything else
            // falls back to the entry at index 1, including an empty value unless the list itself
            // holds one.
            if (honorifics.Contains(honorific))
            {
                return honorific;
            }

            // 「様」を返す。
            return honorifics[1];
        }
        private static string GetHagakiKitAddress(Dictionary<string, string> dictionary, IEnumerable<string> headerNames, int maxLength = int.MaxValue)
        {
            // Unlike GetValue, this comparison does not ignore character width, so a CSV key must
            // equal the header name exactly once whitespace is removed.
            var stripedHeaderNames = headerNames.Select(headerName => spaceRegex.Replace(headerName, string.Empty));

            // 「自宅 住所」や「自宅 字」等、複数のフィールドに分けて情報を格納しているときは、複数情報を結合する
            var result = "";
            // Parts are joined in the order the header names are listed in the definition file,
            // not in the CSV's column order. For example, parts "X市 Y町" and "1-2" give X市Y町1-2.
            foreach (var headerName in stripedHeaderNames)
            {
                // Header names and CSV keys are both compared with whitespace removed.
                var csvKey = dictionary.Keys.FirstOrDefault(key => spaceRegex.Replace(key, string.Empty) == headerName);
                if (csvKey != null)
                {
                    // Whitespace inside the values is removed as well, so the joined parts have no
                    // separators.
                    result += spaceRegex.Replace(dictionary[csvKey], string.Empty);
                }
            }
            // The maxLength cut is applied after joining, to the combined string.
            return Cut(result, maxLength);
        }
        private static string GetValue(Dictionary<string, string> dictionary, IEnumerable<string> headerNames, int maxLength = int.MaxValue)
        {
            var stripedHeaderNames = headerNames.Select(headerName => spaceRegex.Replace(headerName, string.Empty));
            // The first entry in dictionary order wins when its whitespace-stripped key equals any
            // stripped header name, treating full-width and half-width forms as equal. For
            // example, header 自宅 7桁〒 matches a CSV key 自宅７桁〒 written with a full-width 7.
            foreach (var pair in dictionary)
            {
                var isChecked = stripedHeaderNames.Any(headerName => string.Compare(headerName, spaceRegex.Replace(pair.Key, string.Empty), System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreWidth) == 0);
                if (isChecked)
                {
                    return Cut(pair.Value, maxLength);
                }
            }
            // When no header matches, the result is string.Empty, not null.
            return string.Empty;
        }
        /// <summary>
        /// 指定した文字数で文字列を切り捨てます。
        /// </summary>
        /// <param name="value">切り捨てる文字列</param>
        /// <param name="length">切り捨てる文字数</param>
        /// <returns>切り捨てた文字列、または文字数以下の文字列の場合は未加工の文字列</returns>
        private static string Cut(string value, int length)
        {
            // Null passes through unchanged. Length counts UTF-16 chars, so Cut("abcdef", 4) gives
            // abcd and a shorter value is returned as is.
            if ((value != null) && (value.Length > length))
            {
                return value.Substring(0, length);
            }
            return value;
        }

        /// <summary>
        /// Looks up a single fixed header name; used for company, department, position and print
        /// history.
        /// </summary>
        private static string GetValue(Dictionary<string, string> dictionary, string key, int maxLength = int.MaxValue)
        {
            // Substring matching comes first. Any CSV key containing key matches, such as a
            // suffixed 会社名 header for 会社名, and the first such entry in enumeration order is
            // returned.
            if (dictionary.Any(pair => pair.Key.Contains(key)))
            {
                var pair = dictionary.First(pair => pair.Key.Contains(key));
                return Cut(pair.Value, maxLength);
            }
            // Reached only when no key contains key. This exact comparison treats full-width and
            // half-width forms as equal; when nothing matches, the default pair's null Value makes
            // the result null.
            return Cut(dictionary.FirstOrDefault(pair => string.Compare(pair.Key, key, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CompareOptions.IgnoreWidth) == 0).Value, maxLength);
        }
        /// <summary>
        /// 指定したファイルを解析し、一行ずつ列挙するイテレータを返します。
        /// </summary>
        /// <param name="filePath">指定するファイルのパス</param>
        /// <param name="encoding">ファイルの文字コード</param>
        /// <returns></returns>
        private static IEnumerable<Dictionary<string, string>> ParseSendeeCsv(string filePath, Encoding encoding)
        {
            // Because this is an iterator, the reader stays open while the caller enumerates, and
            // each new enumeration opens the file again.
            using (var streamReader = new StreamReader(filePath, encoding))
            {
                using (var csvHelper = new CsvReader(streamReader))
                {
                    // 未対応aのcsvが渡された場合、InvalidRecordExceptionが発生する。
                    // 行のcsvの列数が繰り返し毎に違うとき、InvalidRecordExceptionが発生する。全く違うファイルデータの時は、1回目に発生し、大容量のファイルの読込は中断される。
                    // 上記に対応するために、コールバック関数を作成し、無効なファイルを検知したら、読込を中断するようにする。
                    bool isRead = true;
                    // The lambda captures the flag, so the loop below sees whether bad data was
                    // reported while reading the current record.
                    csvHelper.Configuration.BadDataFound = context => isRead = false;
                    // The first row is taken as the header. For an empty or header-only file, the
                    // loop below never runs and nothing is yielded.
                    csvHelper.Read();

                    // Raw header values become the dictionary keys unchanged, spaces included; the
                    // lookups strip whitespace themselves.
                    var headerRecord = csvHelper.Context.Record;
                    while (csvHelper.Read())
                    {
                        if (isRead)
                        {
                            var dictionary = new Dictionary<string, string>();
                            var record = csvHelper.Context.Record;
                            // The loop is driven by the header count. Extra fields in a longer row
                            // are ignored; for a shorter row, indexing past its end throws, the
                            // catch swallows it, and those columns are simply absent.
                            for (int i = 0; i < headerRecord.Length; i++)
                            {
                                try
                                {
                                    // With duplicate header names, the first column's value is
                                    // kept, because Add throws for each later one.
                                    dictionary.Add(headerRecord[i], record[i]);
                                }
                                catch (Exception)
                                {
                                    // 重複したフィールドが入力されている場合にArgumentExceptionが発生する。
                                }
                            }
                            yield return dictionary;
                        }
                        else
                        {
                            // 無効な行でもBadDataFoundでcsvを閉じないために、再度csvを読込み
                            isRead = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 他社csvの項目を示すJSONファイルから項目名リストを列挙する。
        /// </summary>
        /// <param name="path">他社csvのJSONファイルのパス。</param>
        /// <returns></returns>
        private static Dictionary<string, IEnumerable<string>> LoadOtherCompanyCsvHeaderNames(string path)
        {
            // A relative path is resolved against the process's current directory.
            using (var sr = File.OpenText(path))
            {
                using (var reader = new JsonTextReader(sr))
                {
                    var jobj = JObject.Load(reader);

                    var dictionary = new Dictionary<string, IEnumerable<string>>();
                    // Only top-level properties whose value is a JSON array become entries;
                    // properties with any other kind of value are skipped.
                    foreach (JToken token in jobj.Children())
                    {
                        if (token is JProperty jprop)
                        {
                            if (jprop.Value is JArray jchildren)
                            {
                                // The Select is lazy, so each array element is converted to a
                                // string when the sequence is enumerated, not at load time.
                                dictionary.Add(jprop.Name, jchildren.Select(jtoken => jtoken.Value<string>()));
                            }
                        }
                    }

                    return dictionary;
                }
            }
        }
    }
}
