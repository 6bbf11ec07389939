<%@ Page Language="C#" Inherits="RWC2._Default" %>
<html>
<body>
	<form id="form1" runat="server">
	</form>
</body>
</html>
