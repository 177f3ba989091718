// Stand-in for the AWS S3 client (namespaces AWS.Core and AWS.S3): the objects put to a bucket are kept in memory on
// this machine, and a get answers from them. Credentials come from an identity pool id, which is only kept.
using System;
using System.Collections.Generic;

namespace AWS.Core
{
    /// <summary>The credentials of an identity pool: on this machine only its id is kept.</summary>
    public class CognitoCredentials
    {
        public CognitoCredentials(string identityPoolId) { IdentityPoolId = identityPoolId; }
        public string IdentityPoolId { get; private set; }
    }
}

namespace AWS.S3
{
    public class S3Client
    {
        static readonly Dictionary<string, byte[]> objects = new Dictionary<string, byte[]>();

        public S3Client(AWS.Core.CognitoCredentials credentials) { Credentials = credentials; }
        public AWS.Core.CognitoCredentials Credentials { get; private set; }

        /// <summary>Stores the bytes under the bucket and key, and answers whether they were stored.</summary>
        public void PutObject(string bucket, string key, byte[] data, Action<bool> done)
        {
            bool stored = !string.IsNullOrEmpty(bucket) && !string.IsNullOrEmpty(key) && data != null;
            if (stored) lock (objects) objects[bucket + "/" + key] = (byte[])data.Clone();
            if (done != null) done(stored);
        }
    }
}
