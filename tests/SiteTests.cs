/*
 * Integration tests that drive a running copy of the site over HTTP and check the rendered demo
 * page, its callbacks, a postback and a second start page. Each test instance owns one HttpClient
 * with a cookie container, so every request within a test shares one session. Call first renders
 * the page and then posts a callback whose __XMLARG XML names a method and its parameters, and
 * AssertResult checks the ResultObject envelope that comes back. Field and DataField pull values
 * out of hidden inputs in rendered pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace LorbeRio.Tests
{
	// One class, so xunit runs the tests one at a time: the library's state is static and shared.
	public class SiteTests
	{
		const string Demo = "/LorbeRio/RichWebClientDemo.aspx";

		// A new instance, and so a new session, for each test.
		readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
		{
			// Setting BASE_URL points every test at another host; without it the tests use the
			// local default.
			BaseAddress = new Uri(Environment.GetEnvironmentVariable("BASE_URL") ?? "http://127.0.0.1:8080")
		};

		/// <summary>
		/// Fields alternate name and value, so the count must be even: Post("IsCallBack", "1",
		/// "__XMLARG", x) posts two pairs.
		/// </summary>
		async Task<string> Post(params string[] fields)
		{
			var pairs = new List<KeyValuePair<string, string>>();
			for (int i = 0; i < fields.Length; i += 2)
			{
				pairs.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
			}
			var reply = await client.PostAsync(Demo, new FormUrlEncodedContent(pairs));
			// Any status other than 200 fails the test before the body is read.
			Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
			return await reply.Content.ReadAsStringAsync();
		}

		static string Field(string page, string name)
		{
			// The pattern needs the attributes in exactly the order name, id, value, with name and
			// id equal.
			var m = Regex.Match(page, "name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"");
			Assert.True(m.Success, name + " not found");
			// Decoding turns the escaped serialized XML back into real angle brackets before the
			// tests search it.
			return WebUtility.HtmlDecode(m.Groups[1].Value);
		}

		static string DataField(string page)
		{
			// The forward-name field does not hold data itself; its value is the name of the
			// hidden field that carries the serialized data, so two lookups are needed.
			return Field(page, Field(page, "SerializeField_Forward_name"));
		}

		// Renders the page first, so the session knows the type names, then calls back.
		async Task<string> Call(string method, string args)
		{
			await client.GetStringAsync(Demo);
			return await Post("IsCallBack", "1", "__XMLARG",
				"<Hashtable type=\"Hashtable\"><RemoteObject_V3_key type=\"RemoteObject_V3\"><Params type=\"array\">" + args
				+ "</Params><MethodName type=\"string\">" + method + "</MethodName></RemoteObject_V3_key></Hashtable>");
		}

		static void AssertResult(string reply, string res, string status, string ok)
		{
			// The reply must be nothing but a ResultObject, so a callback that fell through to a
			// full page fails here.
			Assert.StartsWith("<ResultObject type=\"ResultObject\">", reply);
			Assert.EndsWith("</ResultObject>", reply);
			// Wrong-call tests pass "<ResultObject" as res only so this check holds; their real
			// checks are Status and OK.
			Assert.Contains(res, reply);
			Assert.Contains("<Status type=\"string\">" + status + "</Status>", reply);
			Assert.Contains("<OK type=\"bool\">" + ok + "</OK>", reply);
		}

		[Fact]
		public async Task RenderWritesDataAndScript()
		{
			string page = await client.GetStringAsync(Demo);
			string data = DataField(page);
			Assert.StartsWith("<Hashtable type=\"Hashtable\"><MyEmployeesArr type=\"ArrayList\">", data);
			foreach (string name in new[] { "Alex", "Bob", "Maria" })
			{
				Assert.Contains("<Name type=\"string\">" + name + "</Name>", data);
			}
			Assert.Contains("<PictureUrl type=\"string\">http://demo-host.example/LorbeRio/images/1.gif</PictureUrl>", data);
			foreach (string type in new[] { "Employee", "EmployeeAddress", "RemoteObject_V3", "ResultObject" })
			{
				Assert.Contains("function " + type + "()\n{", page);
			}
			// Checks the startup order: HashObject starts as null, then inside a try block it is
			// set from GetObj() before AfterPageLoaded() runs.
			Assert.Matches(new Regex(@"var HashObject = null;//GetObj\(\);\n+try\n\{\nHashObject = GetObj\(\);\nAfterPageLoaded\(\);"), page);

			// Other users, each with a session of its own, render the page at the same time.
			string[] pages = await Task.WhenAll(Enumerable.Range(0, 20).Select(i => new HttpClient { BaseAddress = client.BaseAddress }.GetStringAsync(Demo)));
			foreach (string other in pages)
			{
				// Every concurrent page must still list exactly three employees, so renders must
				// not mix data across sessions; "index." matches index0 to index9.
				Assert.Equal(3, Regex.Matches(DataField(other), "<index. type=\"Employee\">").Count);
			}
		}

		[Fact]
		public async Task CallWithArguments()
		{
			AssertResult(await Call("ReadXX", "<index0 type=\"string\">a</index0><index1 type=\"string\">b</index1>"),
				"<Res type=\"string\">method ReadXX was invoked </Res>", "Success", "True");
		}

		[Fact]
		public async Task CallReturningObjects()
		{
			string reply = await Call("GetNewEmpSource", "");
			AssertResult(reply, "<Res type=\"ArrayList\"><index0 type=\"Employee\"><Name type=\"string\">Tom</Name>", "Success", "True");
			Assert.Contains("<index1 type=\"Employee\"><Name type=\"string\">Anna</Name>", reply);
			Assert.DoesNotContain("<index2", reply);
		}

		[Fact]
		public async Task DataToHandler()
		{
			// The same method name answers by argument: a Hashtable gets the update reply, while a
			// string or no argument gets the string reply.
			AssertResult(await Call("NoMethod", "<index0 type=\"Hashtable\"><Id type=\"number\">5</Id></index0>"),
				"<Res type=\"string\">Server: Update OK</Res>", "Success", "True");
			AssertResult(await Call("NoMethod", "<index0 type=\"string\">x</index0>"),
				"<Res type=\"string\">Return a string </Res>", "Success", "True");
			AssertResult(await Call("NoMethod", ""), "<Res type=\"string\">Return a string </Res>", "Success", "True");
		}

		[Fact]
		public async Task WrongCalls()
		{
			// A number where a string is expected gives a type error, and its Status text must
			// match exactly.
			AssertResult(await Call("ReadXX", "<index0 type=\"number\">1</index0><index1 type=\"string\">b</index1>"),
				"<ResultObject", "ss: Error :  wrong parameter type", "False");
			AssertResult(await Call("GetNewEmpSource", "<index0 type=\"string\">x</index0>"),
				"<ResultObject", "Error: wrong parameters number", "False");
			AssertResult(await Call("ReadXX", ""), "<ResultObject", "Error: wrong parameters number", "False");
			AssertResult(await Call("LoadEmployees", ""), "<ResultObject", "Error: method not found", "False");
			AssertResult(await Call("NoSuchMethod", ""), "<ResultObject", "Error: method not found", "False");
		}

		[Fact]
		public async Task UnreadableCallbackRendersPage()
		{
			// With IsCallBack set but no readable XML, the server renders the whole page instead
			// of a ResultObject.
			string page = await Post("IsCallBack", "1", "__XMLARG", "");
			Assert.DoesNotContain("<ResultObject", page);
			Assert.Contains("<span id=\"Label7\">", page);
		}

		[Fact]
		public async Task PostBackRendersPostedList()
		{
			string page = await client.GetStringAsync(Demo);
			// The page's own __VIEWSTATE is sent back; 5000000000 is beyond the Int32 range, so
			// the test checks that long numbers survive the round trip.
			page = await Post("__VIEWSTATE", Field(page, "__VIEWSTATE"), "SerializeField_PostBack",
				"<Hashtable type=\"Hashtable\"><PostBackObject type=\"Hashtable\"><MyEmployeesArr type=\"ArrayList\">"
				+ "<index0 type=\"Employee\"><Name type=\"string\">Zed</Name><Age type=\"number\">41</Age><Married type=\"bool\">False</Married>"
				+ "<somelong type=\"number\">5000000000</somelong><Date type=\"date\">2001-02-03</Date><Address type=\"EmployeeAddress\"><City type=\"string\">Oslo</City></Address></index0>"
				+ "</MyEmployeesArr></PostBackObject></Hashtable>");
			string data = DataField(page);
			Assert.Contains("<index0 type=\"Employee\"><Name type=\"string\">Zed</Name>", data);
			Assert.Contains("<Age type=\"number\">41</Age>", data);
			Assert.Contains("<Married type=\"bool\">False</Married>", data);
			Assert.Contains("<somelong type=\"number\">5000000000</somelong>", data);
			// Only the year is checked, since the rendered date format is not fixed.
			Assert.Matches("<Date type=\"date\">[^<]*2001", data);
			Assert.Contains("<City type=\"string\">Oslo</City>", data);
			// The posted list replaces the default employees rather than being added to them.
			Assert.DoesNotContain("Alex", data);
			Assert.DoesNotContain("<index1", data);
		}

		[Fact]
		public async Task StartPage()
		{
			// A second application path on the same host must also serve its form.
			var reply = await client.GetAsync("/RWC2/Default.aspx");
			Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
			Assert.Contains("id=\"form1\"", await reply.Content.ReadAsStringAsync());
		}
	}
}
