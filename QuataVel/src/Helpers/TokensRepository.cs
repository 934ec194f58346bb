using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Caching;
using System.Security.Claims;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using QuataVel.Exceptions;
using QuataVel.Http.Models;

namespace QuataVel.Helpers
{
    /// <summary>
    /// Stores the login in a file encrypted with DPAPI at machine scope, with an in-memory cache in
    /// front of it.
    /// </summary>
    public class TokensRepository
    {
        // the file the current login is kept in
        private readonly string _smTokenFilePath;

        /// <summary>
        /// MemoryCache.Default is shared across the whole process, so all instances read and write
        /// the same "token" entry.
        /// </summary>
        private readonly MemoryCache _memoryCache;
        private static string MemoryCacheKey => "token";

        public TokensRepository()
        {
            var appPath = AppDomain.CurrentDomain.BaseDirectory + "/config";
            Directory.CreateDirectory(appPath);
            _smTokenFilePath = appPath + "/tok.dat";

            _memoryCache = MemoryCache.Default;
        }

        /// <summary>
        /// The stored login also replaces the cached one, so GetStoredToken returns it at once.
        /// </summary>
        public void StoreValvavelToken(ValvavelToken token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            // Refusing here means the caller's Persist logs the failure and the login lives in
            // memory only.
            if (string.IsNullOrEmpty(token.RefreshToken))
            {
                // a login without a refresh token could not be renewed, so it is not stored
                throw new ValvavelApiException(
                    "Refusing to store a login without a refresh token. The identity server did not return one, which usually means offline access is not enabled for this client.");
            }

            ProtectAndStoreData(JsonConvert.SerializeObject(token), _smTokenFilePath);
            CacheToken(token);
        }

        /// <summary>
        /// Returns null when neither the login file nor the scratch file exists.
        /// </summary>
        public ValvavelToken GetStoredToken()
        {
            var cachedToken = GetFromCache();
            if (cachedToken != null)
            {
                return cachedToken;
            }

            var path = _smTokenFilePath;
            if (!File.Exists(path))
            {
                // a previous save may have left only the scratch file behind
                var leftover = TempPathFor(_smTokenFilePath);
                if (!File.Exists(leftover))
                {
                    return null;
                }

                path = leftover;
            }

            var lastSmToken = JsonConvert.DeserializeObject<ValvavelToken>(GetUnprotectedData(path));
            CacheToken(lastSmToken);

            return lastSmToken;
        }

        /// <summary>
        /// Returns null when the token has no email claim; a token that is not a JWT throws.
        /// </summary>
        public string GetEmail(string accessToken)
        {
            var token = new JwtSecurityTokenHandler().ReadJwtToken(accessToken).Claims.FirstOrDefault(item => item.Type == "email");
            return token?.Value;
        }

        private static string GetUnprotectedData(string filePath)
        {
            if (!File.Exists(filePath))
                return null;

            var encodedData = File.ReadAllText(filePath);
            byte[] entropy = null;

            // The LocalMachine scope lets any account on this machine decrypt the file, but no
            // other machine can.
            var data = ProtectedData.Unprotect(Convert.FromBase64String(encodedData), entropy, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(data);
            
        }
        
        private static void ProtectAndStoreData(string data, string filePath)
        {
            try
            {
                byte[] entropy = null;
                byte[] dataToEncrypt = Encoding.UTF8.GetBytes(data);

                byte[] protectedBytes = ProtectedData.Protect(
                    dataToEncrypt, entropy, DataProtectionScope.LocalMachine);

                var encodedData = Convert.ToBase64String(protectedBytes);

                // written to a scratch file first and then swapped in, so a reader never
                // finds a half-written login file
                var tempPath = TempPathFor(filePath);
                using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var writer = new StreamWriter(stream, Encoding.UTF8))
                {
                    writer.Write(encodedData);
                    writer.Flush();
                    // Flush(true) forces the bytes to disk before the swap, so the swapped-in file
                    // is never empty after a crash.
                    stream.Flush(true);
                }

                if (File.Exists(filePath))
                {
                    // same disk, and a move that cannot half-happen: a reader sees the old file or
                    // the new one, never a file in between
                    File.Replace(tempPath, filePath, null);
                }
                else
                {
                    File.Move(tempPath, filePath);
                }
            }
            catch (PlatformNotSupportedException ex)
            {
                throw new ValvavelApiException("Failed to store token", ex);
            }
            
        }

        private static string TempPathFor(string filePath)
        {
            return filePath + ".new";
        }

        private void CacheToken(ValvavelToken token)
        {
            if (token == null)
            {
                return;
            }

            // kept a few minutes past the access token's own life
            _memoryCache.Set(MemoryCacheKey, token, token.ExpiresIn().AddMinutes(3));
        }

        private ValvavelToken GetFromCache()
        {
            try
            {
                return _memoryCache.Get(MemoryCacheKey) as ValvavelToken;
            }
            catch
            {
                // a broken cache must never be able to take the token storage down with it
                return null;
            }
        }
    }
}
