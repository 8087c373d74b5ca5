using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Timers;
using Newtonsoft.Json.Linq;
using RestSharp;


namespace Plugin
{
	/// <summary>
	/// Singleton that deals with all network activity
	/// </summary>
	class Network
	{
		private static Network instance;
		/// <summary>
		/// Replaced by checkIfGarsazaServer and logon. Every other request runs on whichever client
		/// was set last, so one of those two must have run first.
		/// </summary>
		private RestClient client;
		private string cookie;

		private Network() { }

		/// <summary>
		/// Created lazily on first access and reused for the life of the process, so the client and
		/// cookie below are shared by every window.
		/// </summary>
		public static Network Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Network();
				}
				return instance;
			}
		}

		/// <summary>
		/// Private method to handle a web request
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private JSONobjects.RootObject errorExecute(IRestRequest request)
		{
			// Checks run in this order: empty body, then HTTP status, then the Result field of the
			// JSON. A body that reads "Error" but has neither details nor a message falls through
			// and is returned.
			IRestResponse<JSONobjects.RootObject> response = client.Execute<JSONobjects.RootObject>(request);
			if (response.Content == "")
			{
				throw new Exception("No response was received from server");
			}
			if (response.StatusCode != HttpStatusCode.OK)
			{
				throw new Exception(response.StatusDescription);
			}
			// Deserializes the items in the object using the default Item deserializer
			JSONobjects.RootObject obj = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONobjects.RootObject>(response.Content,
				new Newtonsoft.Json.JsonConverter[] { new JSONobjects.ItemDeserializer()});
			// Checks if result was an error, and whether message or details gives a result.
			if (obj.Result == "Error")
			{
				// Details take precedence over Message, and only the first detail is reported.
				if (obj.Details.Count != 0)
				{
					throw new Exception(obj.Details[0].Message);
				}
				if ( obj.Message != null)
				{
					throw new Exception(obj.Message);
				}
			}
			
			// If the authentication failed, log user off
			if (obj.Result == "Authenticate")
			{
				// The session is cleared before throwing, so the caller sees the failure with the
				// user already logged off.
				GarsazaModel.Instance.logOff();
				throw new Exception(obj.Message);
			}
			return obj;
		}

		/// <summary>
		/// Public method to check if the server is a Galrelor247 server
		/// </summary>
		/// <param name="Server"></param>
		/// <returns></returns>
		public bool checkIfGarsazaServer(string Server)
		{
			// A fresh client with an empty cookie jar drops any session cookie held by the
			// previous client.
			client = new RestClient(Server);
			client.CookieContainer = new CookieContainer();
			RestRequest request;
			// Check if server responds with 'Logged off' if we logged off
			request = new RestRequest("/api/Logoff", Method.GET);


			// The server is recognised only by its logoff reply containing "Logged off". Any
			// server that answers that way passes.
			return client.Execute(request).Content.Contains("Logged off");
		}		

		/// <summary>
		/// Public method to log on to server
		/// </summary>
		/// <param name="Username"></param>
		/// <param name="Password"></param>
		/// <param name="Server"></param>
		/// <param name="proxyChecked"></param>
		/// <returns></returns>
		public IRestResponse logon(string Username, string Password, string Server, bool proxyChecked)
		{
			// Ensures no proxy will be used (if checkbox is not checked)
			if (!proxyChecked)
			{
				// DefaultWebProxy is process-wide, so this affects every WebRequest in the host
				// program, not only this client.
				WebRequest.DefaultWebProxy = null;
			}
			client = new RestClient(Server);
			client.CookieContainer = new CookieContainer();
			RestRequest request;
			// Builds request for the api
			request = new RestRequest(Method.GET) { Resource = "/api/Logon?u={username}&p={password}" };
			// Resource is set after construction, because the constructor moves the query part
			// into parameters before AddUrlSegment could fill its placeholders.
			request.AddUrlSegment("username", Username);
			request.AddUrlSegment("password", Password);
			// Executes request and parses a response
			IRestResponse response = client.Execute(request);

			// Empty content is returned if an unsuccessful login occurs
			if (response.Content == "")
			{
				throw new Exception("No response was received from server");
			}
			if (response.StatusCode != HttpStatusCode.OK)
			{
				throw new Exception(response.StatusDescription);
			}
			// Save the cookie when login is successful
			CookieCollection cookies = client.CookieContainer.GetCookies(new Uri(Server + "/api/"));
			// Only the first cookie set for the /api/ path is kept. The CookieCollection indexer
			// throws if the server set none.
			cookie = cookies[0].ToString();
			return response;
		}

		/// <summary>
		/// Gets cookie after logon()
		/// </summary>
		/// <returns></returns>
		public string getCookie()
		{
			return cookie;
		}

		/// <summary>
		/// Returns list of projects, in form of an JSON.Project list
		/// </summary>
		/// <returns></returns>
		public List<JSONobjects.Project> getProjects()
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			var request = new RestRequest("/api/rest/Project", Method.GET);
			// Cast assumes ItemDeserializer produced Project items. Any other item type throws
			// InvalidCastException.
			return errorExecute(request).Items.Cast<JSONobjects.Project>().ToList();
		}

		/// <summary>
		/// Returns list of folders that are children to projectcontainer. Folders are in form of an JSON.Folder list
		/// </summary>
		/// <param name="projectId"></param>
		/// <returns></returns>
		public List<JSONobjects.Folder> getProjectChildren(int projectId)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			// parent=0 asks for the folders directly under the project.
			var request = new RestRequest(Method.GET) { Resource = "api/rest/Folder?&p={ProjectId}&parent=0" };
			request.AddUrlSegment("ProjectId", projectId.ToString());
			return errorExecute(request).Items.Cast<JSONobjects.Folder>().ToList();
		}

		/// <summary>
		/// Returns list of folders within a folder, in form of an JSON.Folder list
		/// </summary>
		/// <param name="folderId"></param>
		/// <returns></returns>
		public List<JSONobjects.Folder> getFolderChildren(int folderId)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			var request = new RestRequest(Method.GET) { Resource = "api/rest/Folder?parent={FolderId}&ftype=1" };
			request.AddUrlSegment("FolderId", folderId.ToString());
			return errorExecute(request).Items.Cast<JSONobjects.Folder>().ToList();
		}

		/// <summary>
		/// Returns list of files within a folder, in form of an JSON.Document list
		/// </summary>
		/// <param name="folderId"></param>
		/// <returns></returns>
		public List<JSONobjects.Document> getFolderFiles(int folderId)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			var request = new RestRequest(Method.GET) { Resource = "/api/rest/Document?f={FolderId}" };
			request.AddUrlSegment("FolderId", folderId.ToString());
			return errorExecute(request).Items.Cast<JSONobjects.Document>().ToList();
		}

		/// <summary>
		/// Creates a folder on server
		/// </summary>
		/// <param name="parentId"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public JSONobjects.Folder addFolder(int parentId, string name)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			var request = new RestRequest(Method.POST) { Resource = "/api/rest/Folder?parent={FolderId}" };
			request.AddUrlSegment("FolderId", parentId.ToString());

			// Creates request
			JObject JsonFolderObject = new JObject();
			JsonFolderObject.Add(new JProperty("FolderType", "DOCUMENTS"));
			JsonFolderObject.Add(new JProperty("Name", name));

			request.RequestFormat = DataFormat.Json;
			request.AddParameter("Application/Json", JsonFolderObject.ToString(Newtonsoft.Json.Formatting.None), ParameterType.RequestBody);

			// Executes and inputs result
			JSONobjects.RootObject response = errorExecute(request);
			// An empty Items list yields null rather than an exception, so callers must check the
			// result.
			if (response.Items.Count > 0)
			{
				return (JSONobjects.Folder)response.Items[0];
			}
			else{
				return null;
			}
		}

		/// <summary>
		/// Adds folder to server that has no parent
		/// </summary>
		/// <param name="projectID"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public JSONobjects.Folder addFolderRoot(int projectID, string name)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			var request = new RestRequest(Method.POST) { Resource = "/api/rest/Folder?p={ProjectID}&admin=admin" };
			request.AddUrlSegment("ProjectID", projectID.ToString());

			// Creates application request
			JObject JsonFolderObject = new JObject();
			JsonFolderObject.Add(new JProperty("FolderType", "DOCUMENTS"));
			JsonFolderObject.Add(new JProperty("Name", name));

			request.RequestFormat = DataFormat.Json;
			request.AddParameter("Application/Json", JsonFolderObject.ToString(Newtonsoft.Json.Formatting.None), ParameterType.RequestBody);

			// Executes request
			JSONobjects.RootObject response = errorExecute(request);
			if (response.Items.Count > 0)
			{
				return (JSONobjects.Folder)response.Items[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Gets png document of a file and executes function responseHandler when finished
		/// </summary>
		/// <param name="documentID"></param>
		/// <param name="responseHandler"></param>
		public void getDocumentPreview(int documentID, Action<IRestResponse> responseHandler)
		{
			// No method is given, so RestSharp sends GET. Unlike the other requests, this one does
			// not reset the refresh timer.
			var request = new RestRequest { Resource = "/api/download/Document?a=PREVIEW&r={DocumentID}" };
			request.AddUrlSegment("DocumentID", documentID.ToString());
			// Executed asynchronously so it does not interrupt rendering of image 
			client.ExecuteAsync(request, responseHandler);
		}

		/// <summary>
		/// Gets all overwrites for all new files in garsaza
		/// </summary>
		/// <param name="mainFileName"></param>
		/// <param name="newFileName"></param>
		/// <param name="tempFolder"></param>
		/// <param name="parentID"></param>
		/// <returns></returns>
		public Dictionary<string, int> getOverwrites(string mainFileName, string newFileName, string tempFolder, int parentID)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			List<JSONobjects.Document> garsazaDocs = this.getFolderFiles(parentID);
			List<string> newNames = new List<string>();
			// Replaces newly inserted file with the name it has in garsaza
			foreach(string file in Directory.GetFiles(tempFolder))
			{
				// Names are lower-cased so that matching against server names ignores case.
				newNames.Add(Path.GetFileName(file).ToLower());
			}
			// The main file sits in tempFolder as mainFileName but is uploaded as newFileName, so
			// the list holds its server name instead. Example: a.dwg uploaded as b.dwg leaves
			// b.dwg in the list and removes a.dwg.
			if (mainFileName != newFileName)
			{
				newNames.Remove(mainFileName.ToLower());
				newNames.Add(newFileName.ToLower());
			}
			// Builds dictionary for overwritable files, so the correct ID can be sent to the garsaza server
			Dictionary<string, int> overwrites = new Dictionary<string, int>();
			foreach (JSONobjects.Document doc in garsazaDocs)
			{
				if (newNames.Contains(doc.Name.ToLower()))
				{
					// Of two documents with the same name, in any case, the last is overwritten.
					overwrites[doc.Name.ToLower()] = doc.ID;
				}
			}
			return overwrites;
		}

		/// <summary>
		/// Links a file to server
		/// </summary>
		/// <param name="parentID"></param>
		/// <param name="filePath"></param>
		/// <param name="StatusID"></param>
		/// <param name="renameName"></param>
		/// <param name="DocumentID"></param>
		/// <returns></returns>
		public JSONobjects.RootObject linkFile(int parentID, string filePath, int StatusID, string renameName = "", int DocumentID = -1)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			var request = new RestRequest(Method.POST) { Resource = "/api/rest/Document?f={FolderID}" };
			request.AddUrlSegment("FolderID", parentID.ToString());
			request.RequestFormat = DataFormat.Json;

			// Builds JSON request
			JArray items = new JArray();
			JObject item = new JObject();
			items.Add(item);
			item.Add(new JProperty("StatusID", StatusID));
			item.Add(new JProperty("FileName", Path.GetFileName(filePath)));
			item.Add(new JProperty("Description", ""));
			// An empty renameName keeps the name the file has on disk.
			if (renameName == "")
			{
				item.Add(new JProperty("Name", Path.GetFileName(filePath)));
			}
			else
			{
				item.Add(new JProperty("Name", renameName));
			}
			// -1 creates a new document. Any other value is sent as DocumentID, so the server copy
			// with that ID is overwritten.
			if (DocumentID != -1)
			{
				item.Add(new JProperty("DocumentID", DocumentID));
			}
			item.Add(new JProperty("Charset", "UTF-8"));
			JObject FileRequest = new JObject(new JProperty("Items", items));
			request.AddParameter("Application/Json", FileRequest.ToString(Newtonsoft.Json.Formatting.None), ParameterType.RequestBody);
			return errorExecute(request);
		}
		
		/// <summary>
		/// Links a related document to another document
		/// </summary>
		/// <param name="DocumentID"></param>
		/// <param name="FolderID"></param>
		/// <param name="TargetID"></param>
		/// <returns></returns>
		public JSONobjects.RootObject linkDocuments(int DocumentID, int FolderID, int TargetID)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			var request = new RestRequest(Method.POST) { Resource = "/api/rest/LinkedDocument?r={TargetID}&f={FolderID}&sourcedocument={DocumentID}" };
			// As called from uploadFilesSecondPart, r receives the referenced file and
			// sourcedocument receives the main drawing.
			request.AddUrlSegment("TargetID", TargetID.ToString());
			request.AddUrlSegment("FolderID", FolderID.ToString());
			request.AddUrlSegment("DocumentID", DocumentID.ToString());
			return errorExecute(request);
		}

		/// <summary>
		/// Returns the StatusID for a project
		/// </summary>
		/// <param name="projectID"></param>
		/// <returns></returns>
		public int getStatusID(int projectID)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();
			var request = new RestRequest(Method.GET) { Resource = "/api/rest/DocumentStatus?&p={ProjectID}" };
			request.AddUrlSegment("ProjectID", projectID.ToString());
			// Uses the first status the project returns. Throws if the project returns none.
			return errorExecute(request).Items[0].ID;
		}

		/// <summary>
		/// Uploads selected files to selected folder on server
		/// </summary>
		/// <param name="mainFileName"></param>
		/// <param name="newFileName"></param>
		/// <param name="tempFolder"></param>
		/// <param name="overwrites"></param>
		/// <param name="parentID"></param>
		/// <param name="projectID"></param>
		public void uploadFilesSecondPart(string mainFileName, string newFileName, string tempFolder, Dictionary<string, int> overwrites,  int parentID, int projectID)
		{
			LoginRefreshTimer.Instance.resetTimer();
			Dictionary<string, int> XRefIds = new Dictionary<string, int>();
			// Fetched once, before the loop, and applied to every uploaded file.
			int StatusID = this.getStatusID(projectID);

			// Goes through all files and uploads them, uses overwrites dictionary to determine overwritable files
			foreach (string file in Directory.GetFiles(tempFolder))
			{
				var fileName = Path.GetFileName(file);
				int DocumentID = -1;
				// Keys in overwrites are lower-case, so the local name is lower-cased for the
				// lookup.
				if (overwrites.ContainsKey(fileName.ToLower()))
				{
					DocumentID = overwrites[fileName.ToLower()];
				}
				JSONobjects.RootObject fileResult;
				// If file is the main file
				if (fileName == mainFileName)
				{
					// Renaming is only needed for main file
					if (overwrites.ContainsKey(newFileName.ToLower())){
						// For the main file, a server copy matching the new name replaces any
						// match found on the local name.
						DocumentID = overwrites[newFileName.ToLower()];
					}
					fileResult = this.linkFile(parentID, Path.Combine(tempFolder, mainFileName), StatusID, newFileName, DocumentID);
				}
				else
				{
					fileResult = this.linkFile(parentID, Path.Combine(tempFolder, fileName), StatusID, "", DocumentID);
				}
				// Assumes the stored document comes back as the first item.
				int resultID = fileResult.Items[0].ID;
				// Keyed by local file name, so the main file is stored under mainFileName, not
				// newFileName.
				XRefIds.Add(fileName, resultID);
			}
			// Links all other files as related docs to the main file
			int mainDocumentID = XRefIds[mainFileName];
			// The second pass starts only after every file has an ID, because linking needs both
			// documents on the server.
			foreach (string file in Directory.GetFiles(tempFolder))
			{
				var fileName = Path.GetFileName(file);
				if (fileName != mainFileName)
				{
					// Each referenced file is linked to the main drawing only, never to the other
					// referenced files.
					this.linkDocuments(mainDocumentID, parentID, XRefIds[fileName]);
				}
			}
		}

		/// <summary>
		/// Gets list of files linked to a document
		/// </summary>
		/// <param name="FolderID"></param>
		/// <param name="DocumentID"></param>
		/// <returns></returns>
		public List<JSONobjects.Document> getLinkedFiles(int FolderID, int DocumentID)
		{
			// Resets time on timer.
			LoginRefreshTimer.Instance.resetTimer();

			var request = new RestRequest(Method.GET) { Resource = "/api/rest/LinkedDocument?doc={DocumentID}&f={FolderID}&target=true" };
			request.AddUrlSegment("DocumentID", DocumentID.ToString());
			request.AddUrlSegment("FolderID", FolderID.ToString());
			return errorExecute(request).Items.Cast<JSONobjects.Document>().ToList();
		}
	}
}
