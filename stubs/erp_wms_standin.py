# Stand-in for the ERP and WMS REST APIs and the OA server's REST API (whole host programs, not rebuilt here).
# Web.config points ERPAPIURL at http://127.0.0.1:8091/ERP/, XBJURL at .../XBJ/, APIURL at .../WMS/ and
# OAURL at http://127.0.0.1:8091/ (the OA paths under seeyon/rest/, which answer in the OA's own shapes, below).
# Start: python3 stubs/erp_wms_standin.py [port]   (default 8091, listens on 127.0.0.1 only)
# Every path answers {"Success": bool, "Message": str, "Data": ...} with HTTP 200 (the callers read
# Success/Message from the body); a body that is not the JSON the path expects answers Success false.
# Nothing is stored and there is no ERP/WMS database: what the real host would look up is taken
# from the request itself, as noted at each path. Unknown path: HTTP 404 with Success false.
import json
import re
import sys
from decimal import Decimal, InvalidOperation
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


class BadRequest(Exception):
    pass


def items(body, what):
    """The body as a non-empty list of objects (a single object counts as a list of one)."""
    rows = body if isinstance(body, list) else [body]
    if not rows or not all(isinstance(r, dict) for r in rows):
        raise BadRequest("the body must be a JSON array of %s objects" % what)
    return rows


def need(row, *names):
    for name in names:
        if row.get(name) in (None, ""):
            raise BadRequest("missing field %s" % name)
    return [row[name] for name in names]


def children(row, name):
    value = row.get(name)
    if not isinstance(value, list):
        raise BadRequest("missing array field %s" % name)
    return items(value, name) if value else []


def number(row, name):
    try:
        value = Decimal(str(row.get(name) if row.get(name) not in (None, "") else 0))
    except InvalidOperation:
        value = None
    if value is None or not value.is_finite():
        raise BadRequest("field %s is not a number" % name)
    return value


def cdefind_update(body):
    # POMaintenanceApp: one row per PO line {WorkPoint, Code, Sequence, Delivery1Name/Value, Delivery2Name/Value}.
    rows = items(body, "PO line")
    lines = ["%s-%s" % tuple(need(r, "Code", "Sequence")) for r in rows]
    return "Updated the delivery dates of %d PO line(s): %s" % (len(rows), ", ".join(lines)), len(rows)


def purbillvouch_create(body):
    # InvoiceManageApp.Bookkeeping: invoice headers (DataSetToJson) each with its "details" lines.
    rows = items(body, "invoice")
    count = 0
    for r in rows:
        need(r, "cPBVCode", "cVenCode")
        count += len(children(r, "details"))
    codes = ", ".join(str(r["cPBVCode"]) for r in rows)
    return "Created %d purchase invoice(s) (%s) with %d line(s)" % (len(rows), codes, count), len(rows)


def po_check(body):
    # ZENNEDEXCreateItemLotApp.GetQiSetNum reads Data.Data as an int: the quantity the PO line still
    # allows barcodes for. The real ERP reads the line from its own database; the stand-in takes the
    # posted line (the row of GetSubGridJsonByCreate) and uses that query's thisCreateQty formula:
    # Quantity - CreatedQty + RefuseLotQty + BackLotQty + qc.
    if not isinstance(body, dict):
        raise BadRequest("the body must be a JSON object (one PO line)")
    code, row = need(body, "POCode", "Sequence")
    need(body, "Quantity")
    left = (number(body, "Quantity") - number(body, "CreatedQty") + number(body, "RefuseLotQty")
            + number(body, "BackLotQty") + number(body, "qc"))
    return "PO %s line %s allows %s more" % (code, row, int(left)), {"Data": int(left)}


def modify_batch(body):
    # BasicSettingsApp.UpdateBatchExpirationDate: {ORGCode, ModifyUserCode, ListLot: [{LotCode, INVCode, InvalidTime}]}.
    if not isinstance(body, dict):
        raise BadRequest("the body must be a JSON object")
    lots = children(body, "ListLot")
    names = ["%s/%s -> %s" % (tuple(need(l, "LotCode", "INVCode")) + (l.get("InvalidTime"),)) for l in lots]
    return "Modified the expiry date of %d batch(es): %s" % (len(lots), ", ".join(names)), len(lots)


def morph_create(body):
    # BasicSettingsApp.CmdExecuteData reads Data as [{ID, MTCode, details: [{DetailID, Sequence}]}] and
    # writes them back by Sequence. The ERP would number the new documents itself; the stand-in uses
    # each header's key column Costre as ID and MTCode, and Costre-Sequence as DetailID.
    docs = []
    for r in items(body, "document"):
        key = str(need(r, "Costre")[0])
        lines = [{"DetailID": "%s-%s" % (key, need(d, "Sequence")[0]), "Sequence": d["Sequence"]}
                 for d in children(r, "details")]
        docs.append({"ID": key, "MTCode": key, "details": lines})
    return "Created %d transformation document(s): %s" % (len(docs), ", ".join(d["MTCode"] for d in docs)), docs


def price_by_yl(body):
    # RFQManagerApp.AgreeCS: price entities {ID, cInvCode, cVenCode, ..., list: [price lines]}.
    rows = items(body, "price")
    count = 0
    for r in rows:
        need(r, "cInvCode", "cVenCode")
        count += len(children(r, "list"))
    return "Saved %d price list(s) with %d price line(s)" % (len(rows), count), len(rows)


def container(action, noun, key, target=None):
    # ContainerApp posts the page's value as received; the fields are those of LANTAVIAContainer
    # (ContainerCODE, ContainerID = the parent container) and LANTAVIAContainerLot (LotNo, ContainerID).
    def handle(body):
        rows = items(body, noun)
        names = ["%s -> %s" % tuple(need(r, key, target)) if target else str(need(r, key)[0]) for r in rows]
        return "%s %d %s(s): %s" % (action, len(rows), noun, ", ".join(names)), len(rows)
    return handle


ROUTES = {
    "/ERP/CDEFIND/UPDATE": cdefind_update,
    "/ERP/PurBillVouch/Create": purbillvouch_create,
    "/ERP/POCheck": po_check,
    "/ERP/ModifyBatch/Modify": modify_batch,
    "/ERP/MorphologicalTransformationDoc/Create": morph_create,
    "/XBJ/XBJInv_PriceByYL": price_by_yl,
    "/WMS/LANTAVIAContainerCon/Create": container("Bound", "container", "ContainerCODE", "ContainerID"),
    "/WMS/LANTAVIAContainerCon/Untie": container("Untied", "container", "ContainerCODE"),
    "/WMS/LANTAVIAContainerLot/Create": container("Bound", "lot", "LotNo", "ContainerID"),
    "/WMS/LANTAVIAContainerLot/Untie": container("Untied", "lot", "LotNo"),
}


def oa_token(login_name):
    # The OA's token for a login name with the OA account it is bound to. The real OA checks the REST user and
    # password and looks the account up; the stand-in builds both from the login name.
    if not login_name:
        return None
    return {"id": "token-%s" % login_name,
            "bindingUser": {"id": "member-%s" % login_name, "departmentId": "department-%s" % login_name,
                            "postId": "post-%s" % login_name}}


def oa_attachment(token, raw):
    # BicDoc_/PNBicDoc_ apps post one multipart file; they read atts[].fileUrl. The URL is the file's name.
    found = re.search(rb'filename="([^"]*)"', raw)
    if not token or not found:
        return None
    name = re.split(r"[\\/]", found.group(1).decode("utf-8", "replace"))[-1]
    return {"atts": [{"fileUrl": "seeyon/rest/attachment/%s" % name}]}


def oa_process_start(token, body):
    # A form flow {appName, data: {templateCode, data: {...}}}: code 0 starts it, any other code is a refusal.
    # RFQManagerApp.AgreeByOA keeps affairId and summaryId of data.app_bussiness_data (a JSON text) to cancel it.
    form = body.get("data") if isinstance(body, dict) else None
    template = form.get("templateCode") if isinstance(form, dict) else None
    if not token or not template:
        return {"code": 1, "message": "no token or no form template"}
    started = {"affairId": "%s-%s" % (template, token), "summaryId": "%s-%s-summary" % (template, token)}
    return {"code": 0, "data": {"app_bussiness_data": json.dumps(started)}}


def oa_affair_cancel(token, body):
    # RFQManagerApp.CleanAgreeByOA: {affairId, summaryId, loginName}; the caller takes the text true as done.
    return bool(token) and isinstance(body, dict) and all(body.get(k) for k in ("affairId", "summaryId", "loginName"))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # answers "Expect: 100-continue", which HttpWebRequest sends

    def reply(self, status, success, message, data=None):
        self.answer(status, {"Success": success, "Message": message, "Data": data})

    def answer(self, status, value):
        raw = json.dumps(value, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    def oa_post(self, path, token, raw):
        if path == "/seeyon/rest/attachment":
            value = oa_attachment(token, raw)
            return self.answer(200, value) if value else self.answer(400, {"message": "no token or no file"})
        try:
            body = json.loads(raw.decode("utf-8-sig"))
        except ValueError:
            return self.answer(400, {"message": "the body is not JSON"})
        if path == "/seeyon/rest/token":
            value = oa_token(body.get("loginName") if isinstance(body, dict) else None)
            return self.answer(200, value) if value else self.answer(401, {"message": "no loginName"})
        if path == "/seeyon/rest/bpm/process/start":
            return self.answer(200, oa_process_start(token, body))
        if path == "/seeyon/rest/affair/cancel":
            return self.answer(200, oa_affair_cancel(token, body))
        self.answer(404, {"message": "unknown path %s" % path})

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        url = urlsplit(self.path)
        if url.path.startswith("/seeyon/"):
            return self.oa_post(url.path, parse_qs(url.query).get("token", [""])[0], raw)
        route = ROUTES.get(url.path)
        if route is None:
            return self.reply(404, False, "unknown path %s" % self.path)
        try:
            body = json.loads(raw.decode("utf-8-sig"))
        except ValueError:
            return self.reply(200, False, "the body is not JSON")
        try:
            message, data = route(body)
        except BadRequest as e:
            return self.reply(200, False, str(e))
        self.reply(200, True, message, data)

    def do_GET(self):
        # OA: GET seeyon/rest/token/{user}/{password}?loginName=
        url = urlsplit(self.path)
        if url.path.startswith("/seeyon/rest/token/"):
            value = oa_token(parse_qs(url.query).get("loginName", [""])[0])
            return self.answer(200, value) if value else self.answer(401, {"message": "no loginName"})
        self.reply(404, False, "unknown path %s (the API takes POST)" % self.path)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8091
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
