/*
 * Wraps a cloud face-recognition REST service. It launches FaceActivity to capture a photo, gets
 * the result back as a broadcast, and turns that photo into a face id, a similarity match, an
 * identity check or a newly enrolled face. Each instance registers itself as a receiver when built
 * and tags its launch with its own id, so only the instance that started the capture reacts.
 * Public methods set the Result and Faile callbacks around the launch, and OnReceive then either
 * passes on the photo path or detects a face and passes its id to Result. Every HTTP call goes
 * through ApiRequest, and the face list is named after the lowercased company code.
 */
using Android.Content;
using Android.Graphics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

using System.Net.Http;
using System.Net.Http.Headers;

namespace TalreVio
{
    public class Face : BroadcastReceiver
    {
        private static string subscriptionKey = "YOUR_FACE_API_SUBSCRIPTION_KEY";
        private static string uriBase = "https://southeastasia.api.cognitive.microsoft.com/face/v1.0";
        /// <summary>
        /// Longest allowed image side in pixels. Like the other two statics, it is shared by all
        /// instances and overwritten by Init each time one is built.
        /// </summary>
        private static int SizeLimit = 3600;
        
        /// <summary>
        /// Sends DELETE when isDelete is set, otherwise POST or PUT according to isPost, with the
        /// body typed as application/ plus contentType. A non-empty JSON array goes to result. A
        /// JSON object without an error key goes to result wrapped in a one-item list. Any other
        /// body calls result(null) only on HTTP 200. Empty arrays, error objects, other statuses
        /// and any exception, including one thrown inside result, end in Faile. Because the method
        /// is async void, callers continue before the reply arrives.
        /// </summary>
        public async void ApiRequest(Action<List<Dictionary<string, object>>> result, string method, byte[] byteData, bool isPost = true, string contentType = "octet-stream", bool isDelete = false)
        {

            try
            {
                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", subscriptionKey);
                var uri = uriBase + "/" + method;
                if (byteData == null)
                {
                    // A null body becomes empty so the content can always be built; DELETE sends
                    // no body at all.
                    byteData = new byte[0];
                }

                using (var content = new ByteArrayContent(byteData))
                {
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/" + contentType);

                    var response = isDelete ? await client.DeleteAsync(uri) : isPost ?
                        await client.PostAsync(uri, content) :
                        await client.PutAsync(uri, content);


                    var contentString = await response.Content.ReadAsStringAsync();

                    if (result == null)
                    {
                        // With no callback, the reply is only logged.
                        result = (r) =>
                        {
                            Console.WriteLine("Request Result:" + contentString);
                        };
                    }
                    if (contentString.StartsWith("["))
                    {
                        var rs = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(contentString);
                        if (rs.Count > 0)
                        {
                            result(rs);
                        }
                        else
                        {
                            Faile();
                        }
                    }
                    else if(contentString.StartsWith("{"))
                    {
                        var ro = JsonConvert.DeserializeObject<Dictionary<string, object>>(contentString);
                        if (ro.ContainsKey("error"))
                        {
                            Console.WriteLine(contentString);
                            Faile();
                        }
                        else
                        {
                            result(new List<Dictionary<string, object>>() {ro });
                        }
                    }
                    else
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)//no result
                        {
                            // Callbacks that index r[0] throw on this null, and the catch turns
                            // that into Faile.
                            result(null);
                        }
                        else
                        {
                            Console.WriteLine(contentString);
                            Faile();
                        }
                    }
                    
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Faile();
            }
        }
        public Action<string> Result;
        ResultType _ResultType;
        readonly string _Id = Guid.NewGuid().ToString();//answer only the photo this face asked for
        /// <summary>
        /// Called when a request in ApiRequest fails; the public methods replace it for each
        /// operation.
        /// </summary>
        public Action Faile = () => { };
        /// <summary>
        /// Init runs before registration, so a settings reply that cannot be split into three parts
        /// makes the constructor throw before any receiver is registered.
        /// </summary>
        public Face()
        {
            Init();
            var filter = new IntentFilter();
            filter.AddAction(Action);
            Common.CurrentActivity.RegisterReceiver(this, filter);

        }

        void Init()
        {
            // The reply must hold at least three '|'-separated parts: endpoint, key and maximum
            // image side. Fewer parts make the indexing throw, and a non-numeric third part makes
            // Convert throw.
            var datas = HttpRequest.RequestMobileAspx("GetFaceApi").Split('|');
            uriBase = datas[0];
            subscriptionKey = datas[1];
            SizeLimit = Convert.ToInt32(datas[2]);
        }
        void StartFaceActivity(ResultType rt = ResultType.Faceid)
        {
            this._ResultType = rt;
            Context c = Common.CurrentActivity;
            Intent intent = new Intent(c, typeof(FaceActivity));
            intent.PutExtra("face", _Id);
            // The extra carries this instance's id so that OnReceive can match the reply
            // broadcast.
            c.StartActivity(intent);
        }

        public void GetFaceId(Action<string> f = null, Action faile = null)
        {
            if (f != null)
            {
                Result = f;
            }
            // When f is null, Result keeps its value from the previous call, while Faile is always
            // reset.
            Faile = faile ?? (() => { });
            StartFaceActivity();
        }

        public static string Action = "com.welretra.facereceiver";
        public void FindSimilar(Action<string> f, Action faile = null)
        {
            Faile = faile ?? (() => { });
            StartFaceActivity();
            // Result is assigned after the launch; StartActivity returns before the capture screen
            // runs, so Result is in place when the broadcast arrives.
            Result = (id) =>
            {
                FindSimilar(id, f, faile);
            };
        }

        /// <summary>
        /// Asks the service for the single closest face in the company list and passes its
        /// persisted id to f. A synchronous error calls the faile argument. Failures during the
        /// request call the Faile field, which the public FindSimilar set to the same action.
        /// </summary>
        void FindSimilar(string id, Action<string> f, Action faile = null)
        {
            try
            {
                var datas = new Dictionary<string, object>();
                datas["faceId"] = id;
                datas["largeFaceListId"] = Common.UD.NO_COMP.ToLower();
                datas["maxNumOfCandidatesReturned"] = 1;
                datas["mode"] = "matchFace";
                byte[] byteData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(datas));
                ApiRequest((r) =>
                {
                    f(r[0]["persistedFaceId"].ToString());
                }, "findsimilars", byteData, true, "json");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                faile?.Invoke();
            }
        }

        public void Verify(Action<bool> f)
        {
            // Any service failure reports the user as not matched.
            Faile = () => { f(false); };
            StartFaceActivity();
            Result = (id) =>
            {
                Verify(id, f);
            };
        }

        /// <summary>
        /// Looks up the user's enrolled face id on the server and checks it against up to ten
        /// candidates above 0.8 confidence. Example: with candidate A at 0.92, candidate B at 0.75
        /// and B enrolled, the result is false, because B is filtered out.
        /// </summary>
        void Verify(string id, Action<bool> f)
        {
            string faceid;
            try
            {
                faceid = HttpRequest.RequestMobileAspx("FaceSql", "type", "userfaceid", "userdata", JsonConvert.SerializeObject(Common.UD.Datas));
                if (string.IsNullOrWhiteSpace(faceid))
                {
                    // With no enrolled face, the check fails without calling the service.
                    f(false);
                    return;
                }
                var datas = new Dictionary<string, object>();
                datas["faceId"] = id;
                datas["largeFaceListId"] = Common.UD.NO_COMP.ToLower();
                datas["maxNumOfCandidatesReturned"] = 10;
                datas["mode"] = "matchFace";
                byte[] byteData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(datas));
                ApiRequest((r) =>
                {
                    var list = new List<string>();
                    foreach (var item in r)
                    {
                        if (Convert.ToDouble(item["confidence"]) > 0.8)
                        {
                            list.Add(item["persistedFaceId"].ToString());
                        }
                    }
                    f(list.Contains(faceid));
                }, "findsimilars", byteData, true, "json");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                f(false);
                return;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Broadcasts started by other Face instances carry a different id and are ignored.
            if (intent.GetStringExtra("face") != _Id) return;
            var path = intent.GetStringExtra("path");
            // FaceFilePath mode passes on the raw photo path. Otherwise the photo is uploaded for
            // detection and only the first detected face's id is used, although more attributes
            // are requested.
            if (_ResultType == ResultType.FaceFilePath)
            {
                Result(path);
                return;
            }
            var bitmap = BitmapFactory.DecodeFile(path);
            string paras = "returnFaceId=true&returnFaceLandmarks=false&returnFaceAttributes=age,gender,headPose,smile,facialHair,glasses,emotion,hair,makeup,occlusion,accessories,blur,exposure,noise";
            byte[] byteData = ImageToBytes(bitmap);
            ApiRequest((r) =>
            {
                Result(r[0]["faceId"].ToString());
            }, "detect?" + paras, byteData, true, "octet-stream");

        }

        /// <summary>
        /// Creates the company's face list with PUT only when the server reports "0" for it, then
        /// records the creation. An empty 200 reply also counts as success, through result(null).
        /// </summary>
        void CreateFaceList()
        {
            if (HttpRequest.RequestMobileAspx("FaceSql", "type", "checkcomplist", "NO_COMP", Common.UD.NO_COMP) != "0")
            {
                return;
            }
            byte[] byteData = DictionaryToBytes("name", Common.UD.NO_COMP + "-List");
            ApiRequest((r) =>
            {
                HttpRequest.RequestMobileAspx("FaceSql", "type", "insertcomplist", "NO_COMP", Common.UD.NO_COMP);
            }, "largefacelists/" + Common.UD.NO_COMP.ToLower(), byteData, false, "json");
        }
        
        /// <summary>
        /// Without a face id, it looks up the user's existing one. If one is found, the user must
        /// confirm, and the method runs again with that id so the old face is removed after the new
        /// one is stored. The new photo is then added to the list, its persisted id is saved on the
        /// server, and training of the list is requested.
        /// </summary>
        public void AddFace(string faceid=null)
        {
            CreateFaceList();
            if (string.IsNullOrWhiteSpace(faceid))
            {
                
                faceid = HttpRequest.RequestMobileAspx("FaceSql", "type", "userfaceid", "userdata", JsonConvert.SerializeObject(Common.UD.Datas));
                if (!string.IsNullOrWhiteSpace(faceid))
                {
                    MessageBox.Confirm(Common.CurrentActivity, string.Empty, "人臉數據已存在，確定覆蓋嗎？", (s, e) =>
                    {
                        AddFace(faceid);
                    });
                    return;
                }
            }
            Result = (_path) =>
            {
                byte[] byteData = ImageToBytes(_path);
                ApiRequest((r) =>
                {
                    if (!string.IsNullOrWhiteSpace(faceid))
                    {
                        RemoveFace(faceid);
                    }
                    HttpRequest.RequestMobileAspx("FaceSql", "type", "insertuserface", "faceid", r[0]["persistedFaceId"].ToString(), "userdata", JsonConvert.SerializeObject(Common.UD.Datas));
                    // A null body and a null callback send an empty POST and only log the reply.
                    ApiRequest(null, string.Format("largefacelists/{0}/train", Common.UD.NO_COMP.ToLower()), null);
                }, "largefacelists/" + Common.UD.NO_COMP.ToLower() + "/persistedfaces", byteData);
            };
            StartFaceActivity(ResultType.FaceFilePath);
        }

        public void RemoveFace(string id)
        {
            // Deletes one persisted face; a successful reply is ignored.
            ApiRequest((r) => { }, "largefacelists/" + Common.UD.NO_COMP.ToLower() + "/persistedfaces/" + id, new byte[] { }, false, "json", true);
        }
        private enum ResultType
        {
            Faceid,
            FaceFilePath
        }
        /// <summary>
        /// Takes alternating keys and values and serializes them as a JSON object, so ("name",
        /// "A-List") gives {"name":"A-List"}. An odd count makes objs[i + 1] throw.
        /// </summary>
        byte[] DictionaryToBytes(params object[] objs)
        {
            var datas = new Dictionary<string, object>();
            for (int i = 0; i < objs.Length; i += 2)
            {
                datas[objs[i].ToString()] = objs[i + 1];
            }
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(datas));
        }

        byte[] ImageToBytes(string path, int quality = 100)
        {
            return ImageToBytes(BitmapFactory.DecodeFile(path), quality);
        }

        byte[] ImageToBytes(Bitmap image, int quality = 100)
        {
            // Halves both sides with integer division until each fits within SizeLimit. With a
            // limit of 3600, 8000x6000 becomes 4000x3000 and then 2000x1500.
            while (image.Width > SizeLimit || image.Height > SizeLimit)
            {
                image = Common.ScaleBitmap(image, image.Width / 2, image.Height / 2);
            }
            var ms = new System.IO.MemoryStream();
            // A failed JPEG encode throws instead of returning an empty array.
            if (!image.Compress(Bitmap.CompressFormat.Jpeg, quality, ms))
            {
                ms?.Dispose();
                throw new Exception("Compression to JPEG failed");
            }
            ms.Position = 0;
            
            var buffer = new byte[ms.Length];
            ms.Read(buffer, 0, Convert.ToInt32(ms.Length));
            ms.Close();
            ms.Dispose();
            return buffer;
        }
    }
}
