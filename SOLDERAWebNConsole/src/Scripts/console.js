// The console's one shared script: calls a page's ASMX methods (HTTP POST form, answer read as text)
// and loads or saves an object's JSON in a textarea through them.
var Console = {
    // POSTs the parameters to /Services/<service>.asmx/<method>; calls done(text) with the method's
    // result (the text of the XML answer's root element), or fail(message) with the refusal's message.
    call: function (service, method, params, done, fail) {
        var body = [];
        for (var name in params) { body.push(encodeURIComponent(name) + "=" + encodeURIComponent(params[name])); }
        var xhr = new XMLHttpRequest();
        xhr.open("POST", (window.webRoot || "/") + "Services/" + service + ".asmx/" + method);
        xhr.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        xhr.onload = function () {
            if (xhr.status !== 200) {
                // A refusal's own message: the answer's first line, the exception text without its type.
                var message = xhr.responseText.split("\n")[0].replace(/^[\w.]+Exception: /, "").replace(/&(#\d+|lt|gt|quot|amp);/g, function (m, e) {
                    return e.charAt(0) === "#" ? String.fromCharCode(e.substring(1)) : { lt: "<", gt: ">", quot: "\"", amp: "&" }[e];
                });
                (fail || alert)(method + ": " + (message || xhr.status + " " + xhr.statusText)); return;
            }
            var root = xhr.responseXML && xhr.responseXML.documentElement;
            if (done) { done(root ? root.textContent : xhr.responseText); }
        };
        xhr.send(body.join("&"));
    },
    // Fills the textarea with the (indented) JSON that the method returns.
    load: function (textareaId, service, method, params) {
        Console.call(service, method, params, function (text) {
            var box = document.getElementById(textareaId);
            try { box.value = JSON.stringify(JSON.parse(text), null, 2); } catch (e) { box.value = text; }
        });
    },
    // Sends the textarea's JSON to the method as `jsonString` and shows the answer in `statusId`; with
    // reload, an answer that is JSON is put back in the textarea.
    ask: function (textareaId, service, method, statusId, reload) {
        var box = document.getElementById(textareaId), status = document.getElementById(statusId);
        Console.call(service, method, { jsonString: box.value }, function (text) {
            status.textContent = method + ": " + text;
            if (reload) { try { box.value = JSON.stringify(JSON.parse(text), null, 2); } catch (e) { } }
        }, function (message) { status.textContent = method + " failed: " + message; });
    },
    // Sends the textarea's JSON as the method's parameter `paramName` and shows the answer in `statusId`.
    save: function (textareaId, service, method, paramName, statusId, extra) {
        var params = extra || {};
        params[paramName] = document.getElementById(textareaId).value;
        Console.call(service, method, params, function (text) {
            document.getElementById(statusId).textContent = "Saved: " + text;
        }, function (message) { document.getElementById(statusId).textContent = "Failed: " + message; });
    }
};
