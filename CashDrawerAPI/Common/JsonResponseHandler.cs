/*
 * Carries the outcome of a cash drawer operation (drawer ID, success flag, code and message) and
 * converts it to and from JSON with Newtonsoft.Json. The string constructor parses the JSON into a
 * temporary instance and copies its four values over.
 */
using Newtonsoft.Json;

namespace CashDrawerAPI.Common
{
    public static class JsonResponseHandler
    {
        public class ResponseObject
        {
            public long ClubCashDrawerID { get; set; }
            public bool Success { get; set; }
            public int Code { get; set; }
            public string Message { get; set; }
            public ResponseObject() { }
            public ResponseObject(long ClubCashDrawerID, bool Success, int Code, string Message)
            {
                this.ClubCashDrawerID = ClubCashDrawerID;
                this.Success = Success;
                this.Code = Code;
                this.Message = Message;
            }
            public ResponseObject(string json)
            {
                // Malformed JSON throws from the deserializer. The JSON text null makes FromJson
                // return null, so the copies below then throw a NullReferenceException.
                var response = FromJson(json);
                this.ClubCashDrawerID = response.ClubCashDrawerID;
                this.Success = response.Success;
                this.Code = response.Code;
                this.Message = response.Message;
            }
            public string ToJson()
            {
                // Writes the four public properties by name, so FromJson can read the output back.
                return JsonConvert.SerializeObject(this);
            }
            public static ResponseObject FromJson(string json)
            {
                return JsonConvert.DeserializeObject<ResponseObject>(json);
            }
        }
    }
}
