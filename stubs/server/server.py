#!/usr/bin/env python3
"""Stand-in for the Galrelor 24/7 service, which can't be had here: a small working replacement
that answers the requests the plug-in sends (src/Network.cs, DownloadProgress, UploadProgress).
Data lives in memory, seeded from seed.json beside this file; previews, which the real service's
renderer draws, are a plain grey image made here.

    python3 stubs/server/server.py --port 8247     (listens on 127.0.0.1 only)
"""
import argparse
import json
import os
import re
import secrets
import struct
import threading
import zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

COOKIE = "GSESSION"
FULL_ACCESS = {"VIEW": True, "VIEW_OWN": True, "DOWNLOAD": True, "ADD": True, "ADD_REVISION": True,
               "EDIT": True, "EDIT_OWN": True, "DELETE": True, "ADD_SUBFOLDER": True}


class Failure(Exception):
    """A request the service refuses: answered as Result "Error" with the reason in Details."""


class Service:
    def __init__(self, seed):
        self.accounts = {a["Username"]: a for a in seed["accounts"]}
        self.projects = {p["ID"]: p for p in seed["projects"]}
        self.statuses = seed["statuses"]
        self.folders = {f["ID"]: f for f in seed["folders"]}
        self.documents = {}
        self.next_id = 1000
        for d in seed["documents"]:
            self.documents[d["ID"]] = {"ID": d["ID"], "FolderID": d["FolderID"], "Name": d["Name"], "StatusID": d["StatusID"],
                                       "RevisionNr": 1, "Content": d["Content"].encode()}
        self.links = {(link["Source"], link["Target"]) for link in seed["links"]}
        self.sessions = {}  # cookie value -> {"user": account name, "files": {file name: bytes}}
        self.lock = threading.Lock()

    def new_id(self):
        self.next_id += 1
        return self.next_id

    # --- items as the plug-in's JSONobjects read them ---

    def project_item(self, p):
        return {"ObjectType": "PROJECT", "ID": p["ID"], "Name": p["Name"], "AdminFieldsPresent": p["AdminFieldsPresent"],
                "DefaultDocumentStatusID": p["DefaultDocumentStatusID"], "NrChildren": len(self.children(p["ID"], 0))}

    def folder_item(self, f):
        return {"ObjectType": "FOLDER", "ID": f["ID"], "Name": f["Name"], "ProjectID": f["ProjectID"], "ParentID": f["ParentID"],
                "Type": f["Type"], "Access": f["Access"], "NrChildren": len(self.children(f["ProjectID"], f["ID"]))}

    @staticmethod
    def document_item(d):
        return {"ObjectType": "DOCUMENT", "ID": d["ID"], "DocumentID": d["ID"], "FolderID": d["FolderID"], "Name": d["Name"],
                "Size": len(d["Content"]), "StatusID": d["StatusID"], "RevisionNr": d["RevisionNr"],
                "NrRevisions": d["RevisionNr"], "IsLastRevision": True}

    def children(self, project_id, parent_id):
        return [f for f in self.folders.values() if f["ProjectID"] == project_id and f["ParentID"] == parent_id]

    def folder(self, folder_id):
        if folder_id not in self.folders:
            raise Failure("Folder %d does not exist" % folder_id)
        return self.folders[folder_id]

    def document(self, document_id):
        if document_id not in self.documents:
            raise Failure("Document %d does not exist" % document_id)
        return self.documents[document_id]

    # --- requests ---

    def logon(self, query):
        cookie = secrets.token_hex(16)
        account = self.accounts.get(query.get("u", ""))
        if account is None or account["Password"] != query.get("p"):
            return cookie, envelope(result="Authenticate", message="Logged off: wrong user name or password")
        self.sessions[cookie] = {"user": account["Username"], "files": {}}
        return cookie, envelope(message="Logged on as " + account["Username"])

    def get_projects(self, session):
        account = self.accounts[session["user"]]
        return [self.project_item(self.projects[p]) for p in account["Projects"] if p in self.projects]

    def get_folders(self, query):
        parent = int(query.get("parent", "0"))
        if parent == 0:
            return [self.folder_item(f) for f in self.children(int(query["p"]), 0)]
        return [self.folder_item(f) for f in self.children(self.folder(parent)["ProjectID"], parent)]

    def add_folder(self, query, body):
        name = (body.get("Name") or "").strip()
        if not name:
            raise Failure("A folder needs a name")
        if "parent" in query:
            parent = self.folder(int(query["parent"]))
            if not parent["Access"].get("ADD_SUBFOLDER"):
                raise Failure("You have no right to add a folder in " + parent["Name"])
            project_id, parent_id, access = parent["ProjectID"], parent["ID"], dict(parent["Access"])
        else:
            project_id = int(query["p"])
            if not self.projects.get(project_id, {}).get("AdminFieldsPresent"):
                raise Failure("Only a project administrator can add a folder at the top of a project")
            parent_id, access = 0, dict(FULL_ACCESS)
        if any(f["Name"].lower() == name.lower() for f in self.children(project_id, parent_id)):
            raise Failure("A folder named " + name + " already exists here")
        folder = {"ID": self.new_id(), "Name": name, "ProjectID": project_id, "ParentID": parent_id,
                  "Type": body.get("FolderType", "DOCUMENTS"), "Access": access}
        self.folders[folder["ID"]] = folder
        return [self.folder_item(folder)]

    def get_statuses(self, query):
        project_id = int(query["p"])
        return [dict(s, ObjectType="DOCUMENTSTATUS") for s in self.statuses if s["ProjectID"] == project_id]

    def get_documents(self, query):
        folder_id = self.folder(int(query["f"]))["ID"]
        return [self.document_item(d) for d in self.documents.values() if d["FolderID"] == folder_id]

    def store_documents(self, session, query, body):
        folder_id = self.folder(int(query["f"]))["ID"]
        stored = []
        for item in body.get("Items", []):
            content = session["files"].get(item.get("FileName"))
            if content is None:
                raise Failure("The file " + str(item.get("FileName")) + " was not uploaded")
            if "DocumentID" in item:
                document = self.document(int(item["DocumentID"]))
                document["RevisionNr"] += 1
            else:
                document = {"ID": self.new_id(), "RevisionNr": 1}
                self.documents[document["ID"]] = document
            document.update(FolderID=folder_id, Name=item.get("Name") or item["FileName"], StatusID=item.get("StatusID", 0), Content=content)
            stored.append(self.document_item(document))
        return stored

    def link_documents(self, query):
        target, source = self.document(int(query["r"])), self.document(int(query["sourcedocument"]))
        self.links.add((source["ID"], target["ID"]))
        return [self.document_item(target)]

    def get_linked(self, query):
        source = self.document(int(query["doc"]))["ID"]
        return [self.document_item(self.documents[t]) for s, t in sorted(self.links) if s == source and t in self.documents]


def envelope(items=(), result="OK", message=None):
    details = [{"Result": result, "Message": message}] if result == "Error" else []
    return {"ActionType": None, "Result": result, "Message": message, "Items": list(items), "Details": details}


def uploaded_files(content_type, body):
    """The files of a multipart/form-data body, as WebClient.UploadFile sends it."""
    boundary = content_type.split("boundary=", 1)[1].strip('"').encode()
    for part in body.split(b"--" + boundary)[1:-1]:
        head, _, data = part.partition(b"\r\n\r\n")
        name = re.search(rb'filename="([^"]*)"', head)
        if name:
            yield name.group(1).decode().replace("\\", "/").rsplit("/", 1)[-1], data[:-2]


def preview_png(width=64, height=48, grey=230):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\0" + bytes([grey]) * width for _ in range(height))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 0, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b""))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    service = None

    def do_GET(self):
        self.handle_request("GET")

    def do_POST(self):
        self.handle_request("POST")

    def send(self, status, body, content_type="application/json", cookie=None):
        if not isinstance(body, bytes):
            body = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        if cookie:
            self.send_header("Set-Cookie", "%s=%s; Path=/; HttpOnly" % (COOKIE, cookie))
        self.end_headers()
        self.wfile.write(body)

    def session_cookie(self):
        for part in self.headers.get("Cookie", "").split(";"):
            name, _, value = part.strip().partition("=")
            if name == COOKIE:
                return value
        return None

    def handle_request(self, method):
        url = urlsplit(self.path)
        path = "/" + url.path.lstrip("/")
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        service = self.service
        with service.lock:
            cookie = self.session_cookie()
            if path == "/api/Logoff":
                service.sessions.pop(cookie, None)
                return self.send(200, envelope(message="Logged off"))
            if path == "/api/Logon":
                new_cookie, answer = service.logon(query)
                return self.send(200, answer, cookie=new_cookie)
            session = service.sessions.get(cookie)
            if session is None:
                return self.send(200, envelope(result="Authenticate", message="Please log on to Galrelor 24/7"))
            try:
                self.route(method, path, query, body, session)
            except Failure as failure:
                self.send(200, envelope(result="Error", message=str(failure)))
            except (KeyError, ValueError, IndexError) as error:
                self.send(400, envelope(result="Error", message="Bad request: %r" % error))

    def route(self, method, path, query, body, session):
        service = self.service
        if method == "POST" and path == "/api/servlet.gupld":
            for name, data in uploaded_files(self.headers["Content-Type"], body):
                session["files"][name] = data
            return self.send(200, envelope(message="Uploaded"))
        if path == "/api/rest/Document" and query.get("a") == "DOWNLOAD":
            document = service.documents.get(int(query["r"]))
            if document is None:
                return self.send(404, envelope(result="Error", message="No such document"))
            return self.send(200, document["Content"], "application/octet-stream")
        if path == "/api/download/Document" and query.get("a") == "PREVIEW":
            if int(query["r"]) not in service.documents:
                return self.send(404, envelope(result="Error", message="No such document"))
            return self.send(200, preview_png(), "image/png")
        routes = {
            ("GET", "/api/rest/Project"): lambda: service.get_projects(session),
            ("GET", "/api/rest/Folder"): lambda: service.get_folders(query),
            ("POST", "/api/rest/Folder"): lambda: service.add_folder(query, json.loads(body)),
            ("GET", "/api/rest/DocumentStatus"): lambda: service.get_statuses(query),
            ("GET", "/api/rest/Document"): lambda: service.get_documents(query),
            ("POST", "/api/rest/Document"): lambda: service.store_documents(session, query, json.loads(body)),
            ("POST", "/api/rest/LinkedDocument"): lambda: service.link_documents(query),
            ("GET", "/api/rest/LinkedDocument"): lambda: service.get_linked(query),
        }
        if (method, path) not in routes:
            return self.send(404, envelope(result="Error", message="Not found: " + path))
        self.send(200, envelope(routes[(method, path)]()))


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8247)
    parser.add_argument("--seed", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "seed.json"))
    args = parser.parse_args()
    with open(args.seed) as seed:
        Handler.service = Service(json.load(seed))
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("Galrelor 24/7 stand-in on http://127.0.0.1:%d" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
