<%@ Page Language="C#" Inherits="LorbeRio.RichWebClientDemo" %>
<html>
<head>
	<title>RichWebClientDemo</title>
	<script>
		// Reads the data field that Commit wrote and returns it as script values.
		function GetObj()
		{
			var form = document.forms[0];
			var xml = form.elements[form.elements["SerializeField_Forward_name"].value].value;
			return FromXml(new DOMParser().parseFromString(xml, "text/xml").documentElement);
		}

		function FromXml(node)
		{
			var children = [];
			for (var i = 0; i < node.childNodes.length; i++)
			{
				if (node.childNodes[i].nodeType == 1)
				{
					children.push(node.childNodes[i]);
				}
			}

			var type = node.getAttribute("type");
			switch (type)
			{
				case "ArrayList":
				case "array":
					return children.map(FromXml);
				case "number":
					return Number(node.textContent);
				case "bool":
					return node.textContent == "True";
				case "string":
				case "date":
					return node.textContent;
			}

			var obj = type == "Hashtable" ? {} : new window[type]();
			for (var j = 0; j < children.length; j++)
			{
				obj[children[j].nodeName] = FromXml(children[j]);
			}
			return obj;
		}

		function AfterPageLoaded()
		{
			var names = [];
			for (var i = 0; i < HashObject.MyEmployeesArr.length; i++)
			{
				names.push(HashObject.MyEmployeesArr[i].Name + " " + HashObject.MyEmployeesArr[i].SName);
			}
			document.getElementById("Label7").textContent = names.join(", ");
		}
	</script>
</head>
<body>
	<form runat="server">
		<asp:Label id="Label7" runat="server" />
	</form>
</body>
</html>
