"""Stand-in for launcher-updates.example, the maker's update server that AmastockLuncher asks.
Serves the folder UPDATES_DIR: one subfolder a version, named by its number and holding tool.dll."""
import os
import re

FOLDER = os.environ.get("UPDATES_DIR", "updates")


def handle(method, path, body):
    if path.startswith("/api_amastock/version.php?"):
        numbers = [int(name) for name in os.listdir(FOLDER) if name.isdigit()] if os.path.isdir(FOLDER) else []
        return (200, "text/plain", str(max(numbers)).encode()) if numbers else (404, "text/plain", b"")
    found = re.fullmatch(r"/api_amastock/update/(\d+)/tool\.dll", path)
    file = found and os.path.join(FOLDER, found.group(1), "tool.dll")
    if not file or not os.path.isfile(file):
        return 404, "text/plain", b""
    with open(file, "rb") as f:
        return 200, "application/octet-stream", f.read()
