/*
 * Carries one session's context: school, project and subject, the server and object-storage
 * credentials, and the path to a per-project local database. Its database name and connection
 * string are computed on each read from the current SchoolId, ProjectId and DataBaseName.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Scan.Model
{
    [Serializable]
    public class Token
    {
        /// <summary>
        /// Placeholder {0} takes DbName and {1} takes DataBaseName, so the file lives under
        /// Data\&lt;DataBaseName&gt;\ in the data directory. The SQLite option FailIfMissing=false
        /// lets a missing file be created on open.
        /// </summary>
        private static readonly string connectionString = @"Data Source=|DataDirectory|\Data\{1}\{0};Version=3;MaxPoolSize=10;Pooling=false;FailIfMissing=false";

        private static readonly string dbName = "db_{0}_{1}.db3";

        /// <summary>
        /// Static, so every Token shares one student cache, and [Serializable] leaves it out when
        /// an instance is serialized.
        /// </summary>
        private static readonly Dictionary<string, DataRow> students = new Dictionary<string, DataRow>();

        private string endpoint = "";

        private string accessKeyId = "";

        private string accessKeySecret = "";

        private string bucket = "";

        private string ossKey = "";

        private int scaner;

        private int uploadModel;

        public int Scaner { get => scaner; set => scaner = value; }

        /// <summary>
        /// For example, with SchoolId 12, ProjectId 34 and DataBaseName "x", the data source
        /// becomes |DataDirectory|\Data\x\db_12_34.db3.
        /// </summary>
        public string ConnectionString => string.Format(connectionString, DbName, DataBaseName);

        public string DbName => string.Format(dbName, SchoolId, ProjectId);

        public string Name { get; set; }

        public string DataBaseName { get; set; }

        public int SchoolId { get; set; }

        public string SchoolAdmin { get; set; }

        public int ProjectId { get; set; }

        public string ProjectName { get; set; }

        public int SubjectId { get; set; }

        public string SubjectName { get; set; }

        public int Command { get; set; }

        public string ServerUrl { get; set; }

        /// <summary>
        /// Returns the shared static dictionary itself, so a change made through one Token is seen
        /// by all of them.
        /// </summary>
        public Dictionary<string, DataRow> Students => students;

        /// <summary>
        /// The storage-credential fields begin as empty strings rather than null, while the Qiniu
        /// properties below start as null.
        /// </summary>
        public string OssKey { get => ossKey; set => ossKey = value; }

        public int UploadModel { get => uploadModel; set => uploadModel = value; }

        public string Endpoint { get => endpoint; set => endpoint = value; }

        public string AccessKeyId { get => accessKeyId; set => accessKeyId = value; }

        public string AccessKeySecret { get => accessKeySecret; set => accessKeySecret = value; }

        public string Bucket { get => bucket; set => bucket = value; }

        public string QiniuAccessKey { get; set; }
        public string QiniuSecretKey { get; set; }
        public string QiniuBucket { get; set; }
        public string QiniuDomain { get; set; }
        public int CodeLength { get; set; }
    }
}
