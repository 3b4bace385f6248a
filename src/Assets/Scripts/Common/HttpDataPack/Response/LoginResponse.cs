/*
 * Routes each entry of the login reply to the manager that stores it, matching on the key string.
 * Login bonus, ad URL, user status, invite data and video bonus go to UserDataManager. Drama list,
 * language list, drama master data and the constant list go to MasterDataManager. Entries are
 * handled in the dictionary's enumeration order, and unrecognized keys are skipped without error.
 * The received keys are logged first, in orange.
 */
using System;

using MsgPack;
using System.Linq;

namespace QuavoTo
{
    public class LoginResponse : ApiResponse
    {

        public static void Unpack(MessagePackObject obj)
        {

            MessagePackObjectDictionary data = obj.AsDictionary();

            // The keys are logged before any handler runs, so the list appears even if a later
            // handler throws.
            UnityEngine.Debug.Log("<color=orange>Received login keys: " + string.Join(",", data.Select(k => k.Key.ToString()).ToArray()) + "</color>");

            foreach (var pair in data)
            {
                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;
                if (string.Equals("010001", key))
                {
                    // on login bonus.

                    UserDataManager.Instance.ResponseLoginBonus(value);
                }
                else if (string.Equals("010004", key))
                {
                    // ads url.

                    UserDataManager.Instance.ResponseAdURL(value);
                }
                else if (string.Equals("020004", key))
                {
                    // drama list.
                    MasterDataManager.Instance.ResponseDramaList(value);
                }
                else if (string.Equals("050001", key))
                {
                    // on user status.

                    UserDataManager.Instance.ResponseUserStatusRequest(value);
                }
                else if (string.Equals("070001", key))
                {
                    // on language list.

                    MasterDataManager.Instance.ResponseLanguageList(value);
                }
                else if (string.Equals("020001", key))
                {
                    // drama master data.

                    MasterDataManager.Instance.SetDramaMasterData(DramaMasterData.Unpack(value));
                }
                else if (string.Equals("010005", key))
                {
                    // invite data.
                    UserDataManager.Instance.ResponseInviteData(value);
                }
                else if(string.Equals("010006", key))
                {
                    // The raw value is passed on as is; ResponseConstantList does the unpacking.
                    MasterDataManager.Instance.ResponseConstantList(value);
                }
                else if (string.Equals("010007", key))
                {
                    // As with the other UserDataManager keys, the value is handed over unparsed.
                    UserDataManager.Instance.ResponseVideoBonus(value);
                }
            }
            
        }
    }

}
