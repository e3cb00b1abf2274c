<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Console deactivated</title>
</head>
<body>
<h1>The Normalize console is deactivated</h1>
<p>An administrator has switched the console off. Its pages answer again once it is activated.</p>
</body>
</html>
