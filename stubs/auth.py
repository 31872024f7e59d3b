"""Stand-in for auth.example, the maker's sign-in/licence server that the tool's Login asks (POST /api/).
It hands out sessions and refuses every login check: nothing makes it accept one."""
import json
import uuid
from urllib.parse import parse_qs


def handle(method, path, body):
    if method != "POST" or path != "/api/":
        return 404, "text/plain", b""
    if parse_qs(body.decode("utf-8", "replace")).get("mode") == ["session"]:
        answer = {"code": 200, "message": uuid.uuid4().hex}
    else:
        answer = {"code": 401, "message": "ログイン情報が正しくありません。"}
    return 200, "application/json", json.dumps(answer).encode()
