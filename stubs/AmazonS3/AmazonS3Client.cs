// Stand-in for the Amazon S3 client: a small working replacement. A bucket is a folder under the
// root named by the environment variable S3_BUCKET_ROOT (default "./bucket"); an empty bucket name is
// the root itself. Keys are paths below it with "/" between the parts. The callbacks are called at
// once, on the calling thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Amazon.Runtime;
using Amazon.S3.Model;

namespace Amazon.S3
{
    public class S3CannedACL
    {
        public static readonly S3CannedACL Private = new S3CannedACL();

        S3CannedACL() { }
    }

    public interface IAmazonS3
    {
        void ListObjectsAsync(string bucketName, string prefix, AmazonServiceCallback<ListObjectsRequest, ListObjectsResponse> callback);
        void GetObjectAsync(string bucketName, string key, AmazonServiceCallback<GetObjectRequest, GetObjectResponse> callback);
        void PostObjectAsync(PostObjectRequest request, AmazonServiceCallback<PostObjectRequest, PostObjectResponse> callback);
    }

    public class AmazonS3Client : IAmazonS3
    {
        // Credentials and region are taken but not checked: the files are local.
        public AmazonS3Client(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
        }

        static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("S3_BUCKET_ROOT");
                return Path.GetFullPath(string.IsNullOrEmpty(root) ? "./bucket" : root);
            }
        }

        static string BucketFolder(string bucketName)
        {
            string root = Root;
            string folder = Path.GetFullPath(Path.Combine(root, bucketName ?? string.Empty));
            if (!IsInside(root, folder)) throw new AmazonServiceException("Access Denied", HttpStatusCode.Forbidden);
            return folder;
        }

        static string ObjectPath(string bucketName, string key)
        {
            if (string.IsNullOrEmpty(key)) throw new AmazonServiceException("An object needs a key", HttpStatusCode.BadRequest);
            string folder = BucketFolder(bucketName);
            string path = Path.GetFullPath(Path.Combine(folder, key.Replace('/', Path.DirectorySeparatorChar)));
            if (!IsInside(folder, path) || path == folder) throw new AmazonServiceException("Access Denied", HttpStatusCode.Forbidden);
            return path;
        }

        static bool IsInside(string folder, string path)
        {
            return path == folder || path.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        // The objects whose keys start with the prefix, in key order. A bucket folder that does not
        // exist yet lists as empty.
        public void ListObjectsAsync(string bucketName, string prefix, AmazonServiceCallback<ListObjectsRequest, ListObjectsResponse> callback)
        {
            var request = new ListObjectsRequest();
            ListObjectsResponse response = null;
            Exception error = null;
            try
            {
                string folder = BucketFolder(bucketName);
                var objects = new List<S3Object>();
                if (Directory.Exists(folder))
                {
                    foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        string key = Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');
                        if (!string.IsNullOrEmpty(prefix) && !key.StartsWith(prefix, StringComparison.Ordinal)) continue;
                        var info = new FileInfo(file);
                        objects.Add(new S3Object { Key = key, LastModified = info.LastWriteTime, Size = info.Length });
                    }
                }
                objects.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
                response = new ListObjectsResponse { S3Objects = objects, HttpStatusCode = HttpStatusCode.OK };
            }
            catch (Exception e)
            {
                error = e;
            }
            Answer(callback, new AmazonServiceResult<ListObjectsRequest, ListObjectsResponse>(request, response, error));
        }

        // The object's bytes, as a stream the caller reads.
        public void GetObjectAsync(string bucketName, string key, AmazonServiceCallback<GetObjectRequest, GetObjectResponse> callback)
        {
            var request = new GetObjectRequest();
            GetObjectResponse response = null;
            Exception error = null;
            try
            {
                string path = ObjectPath(bucketName, key);
                if (!File.Exists(path)) throw new AmazonServiceException("The specified key does not exist: " + key, HttpStatusCode.NotFound);
                response = new GetObjectResponse { ResponseStream = new MemoryStream(File.ReadAllBytes(path), false), HttpStatusCode = HttpStatusCode.OK };
            }
            catch (Exception e)
            {
                error = e;
            }
            Answer(callback, new AmazonServiceResult<GetObjectRequest, GetObjectResponse>(request, response, error));
        }

        // Writes the request's stream to the object's file, replacing what was there, and closes
        // the stream.
        public void PostObjectAsync(PostObjectRequest request, AmazonServiceCallback<PostObjectRequest, PostObjectResponse> callback)
        {
            PostObjectResponse response = null;
            Exception error = null;
            try
            {
                if (request.InputStream == null) throw new AmazonServiceException("Nothing to post", HttpStatusCode.BadRequest);
                string path = ObjectPath(request.Bucket, request.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string temp = path + ".part";
                using (var file = File.Create(temp))
                    request.InputStream.CopyTo(file);
                File.Move(temp, path, true);
                response = new PostObjectResponse { HttpStatusCode = HttpStatusCode.NoContent };
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                if (request != null && request.InputStream != null) request.InputStream.Dispose();
            }
            Answer(callback, new AmazonServiceResult<PostObjectRequest, PostObjectResponse>(request, response, error));
        }

        // As with a callback run later by the engine, an exception thrown inside the callback is
        // logged and does not reach the caller.
        static void Answer<TRequest, TResponse>(AmazonServiceCallback<TRequest, TResponse> callback, AmazonServiceResult<TRequest, TResponse> result)
        {
            if (callback == null) return;
            try
            {
                callback(result);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[S3] exception in a callback: " + e);
            }
        }
    }
}
