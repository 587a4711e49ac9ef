/*
 * Holds the server's answer to the plugin connect call, on top of the success flag and errors of
 * ResponseBase. Credentials come from the encrypted credentials string, decrypted with the key and
 * IV carried in Key, or else from the plain pos_credentials object.
 */
using System;
using Clients.EvbeNor.Helpers;
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class ConnectResponse : ResponseBase
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("credentials")]
        public string CredentialsString { get; set; }

        [JsonProperty("pos_credentials")]
        public Credentials PosCredentials { get; set; }

        /// <summary>
        /// Computed on every read. Key must look like password:iv, and only the first two
        /// colon-separated parts are used. Any failure, such as a missing Key, a wrong key length
        /// or bad Base64, returns null.
        /// </summary>
        [JsonIgnore]
        public Credentials Credentials
        {
            get
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(CredentialsString))
                    {
                        var decryptedString = Cryptography.Decrypt(CredentialsString, Key.Split(':')[0],
                            Key.Split(':')[1]);
                        return JsonConvert.DeserializeObject<Credentials>(decryptedString);
                    }

                    return PosCredentials;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        [JsonProperty("wallet_id")]
        public Guid? WalletId { get; set; }

        [JsonProperty("deposit_wallet_id")]
        public Guid? DepositWalletId { get; set; }

        [JsonProperty("pos_enabled")]
        public bool PosEnabled { get; set; }

        [JsonProperty("pos_address")]
        public string PosAddress { get; set; }

        [JsonProperty("pos_port")]
        public int PosPort { get; set; }

        [JsonProperty("restaurant_code")]
        public string RestaurantCode { get; set; }

        [JsonProperty("join_us_url")]
        public string JoinUsUrl { get; set; }
    }
}
