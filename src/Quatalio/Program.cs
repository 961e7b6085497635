/*
 * Holds the launcher's shared settings, constants and singletons, and its entry point. Main picks
 * the settings file name from the arguments, creates the data folders, reads the global file from
 * the common application data folder and then the per-user file, and then runs MainForm.
 * SaveConfig writes both files back only when ConfigChanged is set. The LOG helpers append
 * timestamped lines to log.txt in the user folder, filtered by logLevel.
 */
using System;using System.Net;using System.Diagnostics;using System.Windows.Forms;using System.Xml;using System.IO;using System.Drawing; using System.Threading;using System.Security.Cryptography;using System.Text;
namespace Quatalio
{
	static class Program
	{
        public const String ImoURL="calririo.example";		
        public const String ConnectURL="imocon4";
		public const String Calririo="Calririo";
        public const String ImoGUID="{E3B5A4DD-3F17-4974-AEC6-25098B888669}";
        public const int ScrollStep=50;
        public static String RSAPubKey =
                     "<RSAKeyValue><Modulus>94N8azDWyjvyCD0pjarOw+trcOwjOLomyCSYsiNhpyRWtrDBGtIU2iAre53k"+
                     "slOoD2YZPdaqWkoilxR7HLn3LpJG8R9rrb02S4skLogAYEyaORm7CYW21EtHiJ3u6BWIG/fjxSeXnVB0II/13WRU1lpBQWPRiIohIx"+
                     "5ZHNIx/eSJXylLGjwhZzl36eJXftdk8fnV3FJJ+yLBGR9t8M5ucKzsnXnp430huD3sJ90rdYp5F34IG6RSWlQ5uOcAXLvinVZhfb6+ctTdjquG"+
                     "VC+1A0au9b/bqIW7ExV7XKRgY8CHC2Fbhmev3BCcZ8321nFV91x7dW36l7Y1YJCWcHCimOOlqRUeBicalyZEFizof3Ue+2svZEXD5wJLQUscDJh"+
                     "YMLucxnFoKQBUpKAuVvQD8gQQMfbCMUWoTo2hoKhZ22acVXXGfIxmkqci5AE6xMoLbPMEqKKwPj9dkVOFWkkYkHiDY6C29Bipz/JBeM0NbkRrKEbu"+
                     "37qZ121gsrbpOsl2hT+GZE0HApIwaiK/9UzJZ7vfl2ZHeFl2jPR32acy8Puss8Fy4Gz+klCNi6C9Xp3B6ewZ1K+dU0VAa/Tdq38vurU1dmRslf+7X"+
                     "7L9e593ds5eBTdd2Sonv+TMq2ttnwpI6J2kDI83TSmg/hjhDspTalKq3+4wUriIozfG/Cu6Atf51ockkko0nWO6fnc=</Modulus><Exponent>AQAB"+
                     "</Exponent></RSAKeyValue>";	
        /// <summary>
        /// RSA key in the XML format read by FromXmlString, including the private parameters that
        /// Decrypt needs; LoadConfig and SaveConfig use it for the saved password.
        /// </summary>
        public const String RSAPassKey =
                     "<RSAKeyValue><Modulus>4IM8jI36yHn1qgc38VXCkRNukeHMXfeWNSMAG8jINY/K9GofwirS6qcbh/VBoNNdrRVgnXbepd9Y4C78pr7h6GZm"+
                     "I2hYC2kife8HA8xm0vO1p7tvqwK6PhPUL7UhJlLsZCvfMrcRtFHBja+R2mf7kXSPqwKkQItyTqPjf+71k/zQvMDDG+r6tSJ1MS0aNJVcTMpqUD"+
                     "+8OSOLRSrMfjIUZTbMW5qQn/UxvlnWyCu9gA5+xiNqzUrV6jD+qwHgnBp5TSM0m6E+n8UXdu9daZwQx7zI3bHtRILu3AmGw4mqLQb8vWofHN+1"+
                     "shgjKzVFTA9PeYkqVmW0R262XwV/gaUN6Q==</Modulus><Exponent>AQAB</Exponent><P>6ORe3czrkJe9dXVzF8Tr/0Vqpv9t8HTy0TVf"+
                     "14yq/6COmYcmyXZHXLLYkxm3Dl8cN8/5NnHsJxeQopvLCSJSqzLEGz8GiqyotYo50Kos6wASPZkL0XiH6KSqC6wpmN1q9j5doj8BPHG7VyGzaQ"+
                     "V83/ntZhhhElzyItn8Er1blrE=</P><Q>9soFtGKEM0ICAwnwmtW4InmQYJwG/vYezATPhdKq5hwKvSsIcNdUwqKYJFnbO4IIjDWXAa0iujuuC"+
                     "Ub7UINAEMuArl4uGsqOgGMluzSt2pQFepl8SV7kVPLZ4I4o7kg+1tO3x9QqVfC3NM9S/E5e8SMEO7ZBwt65PDIb5n7hqLk=</Q><DP>C2oF7ED"+
                     "62p9VPch/145jMqOoUn76WGqi6/X9uIbAar7nvkaNdBpD7Rsm2i7MdfvbWjDrOevjcxcIk6+nB8+S1akrS1qPa4SC0ELyCnQMt4fNXQ9/MMkDg"+
                     "DdxzhimAUP41hDAbg9AdEHuuJqCPId0U1XgeLyBJXFAvMyKOjDlqEE=</DP><DQ>BuMqd5dMQzXzYmxTl66hPe0Ql3GjTFhIEb+Mnxp7BIMB1b"+
                     "euu5920RvCjTkowidl36vbNAPF9VaXC9E8UEnpbs6PH86nEL5YbcLWmbvlojUBViOUcWPBkZFZfUfaYpQHlO1BssT8DXvzUPj8QuhZA/fLNXNn"+
                     "sG2Q09o+Jxehapk=</DQ><InverseQ>JmLF2vKCLceOm11bOaFQ0Bov5LLEC+xH0roX7fIy0NwGOWeR5QjtB50ij1MxhtxgGeFX9s6JjaG+E9U"+
                     "Qb63VKjodkAfUnFNj2+JA19mkoB1EiSUAzlNTciARk32fn2D5nx8SVv72OG9vq79Atj2jXoWGItmszb+u9uE09HttR4k=</InverseQ><D>UMk"+
                     "oWnMkUEsCSOI8EQ0I6+cQHFIhlZZnaEtl2JmQ4SUSpIwjTVzXdDQZRfzMVrB3vrY4g7CoQQtzEYgWxXFeHJ/sFMWRGNoF3UbLQWSlgzbKoMZjU"+
                     "iezGG9OJLSKbx3bjdfzgm45YqcgfHk2hF5yOU61+5UBwW/r+7whOoGjwFHFt6MYv58+iAbAYsDUFKKmrSx4mhF3TJdLDoyW2YXlDCtMkV/cOdl"+
                     "vNGzeJzToU8BKwMy2qddNFZuwifhRghgp2F1UJqSxH9Sd2T/06HbRNo4ox05PN424z607hDBg3F99rarXUdyN8DTni7oeQVNWHr8wE5ndZIAvx"+
                     "dlOPV8zAQ==</D></RSAKeyValue>";
        public static String appPath;
        public static String userPath;		
        public static Boolean GlobalsLoaded=false;
        /// <summary>
        /// The LOG helpers test for 1, 2, 3 and 4, so any value of 4 or more writes every level;
        /// the "debug" argument sets 5.
        /// </summary>
        public static int logLevel=1; // 1 => Error, 2 => warn, 4 => debug, sonst nur info
        public static Boolean UserLoaded=false;
        public static String UserName=null;
        public static String PassWord=null;
        public static Boolean SavePassword=false;
        public static String lastNews=null;
        public static String LastRules=null;
        public static Boolean autoStartClient=false;
        public static Boolean autoIngameLogin=false;
        public static Boolean autoCloseConnect=false;
        /// <summary>
        /// Holds one byte per slot and is saved as a string of 'e' and 'd' letters, so these
        /// defaults save as "ededeDddd" with every 0 as 'e' and every 1 as 'd', giving "edededddd".
        /// </summary>
        public static byte[] LanguageSettings = new byte[] {0,1,0,1,0,1,1,1,1}; // 0=> ist english, 1 => ist deutsch        
        public static Boolean betaMode=false;
        public static Color generalBackColor=Color.FromArgb(64,64,64);
        public static Color activeBackColor=Color.FromArgb(224,224,224);
        public static Color passiveBackColor=Color.Gray;
        public static Color generalTextColor=Color.FromArgb(255,255,255);
        public static Color activeTextColor=Color.FromArgb(0,0,0);
        public static Color passiveTextColor=Color.FromArgb(255,255,255);
        /// <summary>
        /// Both appPath and userPath use this name; the "beta" or "test" argument changes it to
        /// testsettings.xml before any file is read.
        /// </summary>
        public static String Settings="settings.xml";
        /// <summary>
        /// Prefix saved in and loaded from the global file; on XP or older, Main replaces it after
        /// loading.
        /// </summary>
        public static String HTTPS="https://";
        public static int NextFrame=0;
        public static Boolean autoTab=true;
        public static Boolean ConfigChanged=false;
        public static String[] Languages = {"en", "de"};
        public static Boolean ActionUninstall=false;
        public static Boolean ClientStarted=false;
        public static String L2Path;
        /// <summary>
        /// A non-null result means the Mono.Runtime type exists, which is how running on Mono is
        /// detected.
        /// </summary>
        public static Boolean IsRunningOnMono = Type.GetType("Mono.Runtime")!=null;
        /// <summary>
        /// A major version of 5 or lower covers Windows XP and earlier.
        /// </summary>
        public static Boolean IsRunningOnXP=Environment.OSVersion.Version.Major<=5;
        public static Boolean IsImocon2=false;
        public static ClientChecker checker=new ClientChecker();
        public static NewsLoader newsloader=new NewsLoader();

		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
            // This first pass has to come before InitConfig and LoadConfig, because Settings
            // decides which files they read.
            if (args.Length>=1) foreach (String arg in args)
            {
                switch (arg)
                {
                    case "beta":case "test":
                        Settings="testsettings.xml";
                        betaMode=true;
                        break;
                }
            }
			InitConfig();			
			LoadConfig();
            // Runs after LoadConfig, so on these systems it replaces any HTTPS value read from the
            // global file.
            if (IsRunningOnXP)
            {
                HTTPS="http://old.";
            }
            checker.setCommand(ClientChecker.Command.FastCheck);            
            newsloader.Start();            
            // This second pass runs after LoadConfig, so "debug" overrides any log level read from
            // the settings files.
            if (args.Length>=1) foreach (String arg in args)
            {
                switch (arg)
                {
                    case "uninstall":
                        ActionUninstall=true;
                        break;
                    case "debug":
                        logLevel=5;
                        break;
                }
            }
			Application.Run(new MainForm());
		}
		/// <summary>
		/// Both folders are named by the Calririo constant; CreateDirectory does nothing when a
		/// folder already exists, so repeated starts do not fail here.
		/// </summary>
		public static void InitConfig()
		{
			appPath=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Calririo );
			userPath=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),Calririo);
			Directory.CreateDirectory(appPath);
			Directory.CreateDirectory(userPath);
		}		
		/// <summary>
		/// Reads the global file first and then the user file, each in its own try block, so a
		/// missing or broken global file does not stop the user file from loading. Any exception
		/// inside a loop ends that loop, leaving the later nodes unread and that file's Loaded flag
		/// false. The user file is read second, so its logLevel overrides the global LogLevel.
		/// </summary>
		public static void LoadConfig()
		{			
			// wir versuchen die allgemeinen Dinge aus dem App Path zu laden
			try
			{
				// This only reaches the log if logLevel is already 4 or more before loading, which
				// the default of 1 is not.
				LOGDEBUG("Lade die globale config aus "+Path.Combine(appPath,Settings));
				XmlDocument doc=new XmlDocument();
				doc.Load(Path.Combine(appPath,Settings));
				foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				{
					switch (node.Name)
					{
						case "ClientPath": L2Path=node.InnerText;
						break;
						case "LogLevel":logLevel=Int32.Parse(node.InnerText);
						break;
						case "HTTPS": HTTPS=node.InnerText;
						break;
					}
					
				}
				GlobalsLoaded=true;
			}catch (Exception e) { LOGDEBUG("Exception beim laden der globale config:"+e.Message);}
			
			// und nun die sachen vom user path
			try
			{
				LOGDEBUG("Lade die user config aus "+Path.Combine(userPath,Settings));
				XmlDocument doc=new XmlDocument();
				doc.Load(Path.Combine(userPath,Settings));
				foreach (XmlNode node in doc.DocumentElement.ChildNodes)
				{
					switch (node.Name)
					{
						case "username": UserName=node.InnerText;
						break;
						case "password": byte[] arr=Convert.FromBase64String(node.InnerText);
						RSACryptoServiceProvider rsaClient=new RSACryptoServiceProvider();
						rsaClient.FromXmlString(RSAPassKey);
						// The true argument selects OAEP padding and matches the Encrypt call in
						// SaveConfig. A value that fails to decrypt throws here and stops the rest
						// of the user file from being read.
						byte[] arr2=rsaClient.Decrypt(arr,true);
						PassWord=System.Text.Encoding.UTF8.GetString(arr2);
						break;						
						case "savepass": SavePassword=(node.InnerText=="True"); 
						break;						
						case "lastnews": lastNews=node.InnerText; 
						break;						
						case "lastrules": LastRules=node.InnerText; 
						break;						
						case "autoStartClient": autoStartClient=(node.InnerText=="True");
						break;						
						case "autoIngameLogin": autoIngameLogin=(node.InnerText=="True");
						break;						
						case "autoCloseConnect": autoCloseConnect=(node.InnerText=="True");
						break;
						case "langsettings":
							// Reads one letter per slot: 'd' sets 1, 'e' sets 0, and any other
							// letter keeps the current value. A shorter string leaves the trailing
							// slots unchanged, so "ed" only changes slots 0 and 1; letters beyond
							// the array are ignored.
							for (int i=0;i<LanguageSettings.Length;i++)// e=english d=deutsch
							{
								if (i>=node.InnerText.Length) continue;
								switch (node.InnerText[i])
								{
									case 'd': LanguageSettings[i]=1;
									break;
									case 'e': LanguageSettings[i]=0;
									break;
								}
							}
						break;
						case "logLevel":logLevel=Int32.Parse(node.InnerText);
						break;
						default:
						break;
					}
					
				}
				UserLoaded=true;
			}catch (Exception e) { LOGDEBUG("Exception beim laden der user config:"+e.Message);}
			// Nothing loaded counts as unsaved, so a later SaveConfig writes only after some code
			// sets ConfigChanged again.
			ConfigChanged=false;
		}
		/// <summary>
		/// Returns at once unless ConfigChanged is set. Otherwise it rebuilds both files from the
		/// static fields, each in its own try block. After both attempts, it marks both sets as
		/// loaded and clears ConfigChanged, whether or not the writes succeeded.
		/// </summary>
		public static void SaveConfig()
		{
			if (!ConfigChanged) return;
			try
			{
				// wir versuchen die allgemeinen Dinge in den App Path zu speichern
				LOGDEBUG("Speichere die globale config in "+Path.Combine(appPath,Settings));
				XmlDocument globals=new XmlDocument();
				// Both files use "global" as the root element; LoadConfig reads the children of
				// whatever root it finds.
				XmlNode el=globals.AppendChild(globals.CreateNode(XmlNodeType.Element,"global",null));
				el.AppendChild(globals.CreateNode(XmlNodeType.Element,"ClientPath",null)).InnerText=L2Path;
				el.AppendChild(globals.CreateNode(XmlNodeType.Element,"HTTPS",null)).InnerText=HTTPS;
				el.AppendChild(globals.CreateNode(XmlNodeType.Element,"LogLevel",null)).InnerText=logLevel.ToString();
				globals.Save(Path.Combine(appPath,Settings));
			}catch (Exception e) {LOGDEBUG("Exception beim speichern der globalen config:"+e.Message);}
			try
			{
				// und nun die sachen vom user path
				LOGDEBUG("Speichere die user config in "+Path.Combine(userPath,Settings));
				XmlDocument user=new XmlDocument();
				XmlNode el=user.AppendChild(user.CreateNode(XmlNodeType.Element,"global",null));
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"username",null)).InnerText=UserName;
				// The password element is written only when SavePassword is set, so turning that
				// off removes a stored password at the next save.
				if (SavePassword)
				{
					byte[] arr=System.Text.Encoding.UTF8.GetBytes(PassWord);
					RSACryptoServiceProvider rsaClient = new RSACryptoServiceProvider();
					rsaClient.FromXmlString(RSAPassKey);
					byte[] arr2=rsaClient.Encrypt(arr,true);
					el.AppendChild(user.CreateNode(XmlNodeType.Element,"password",null)).InnerText=Convert.ToBase64String(arr2);
				}
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"savepass",null)).InnerText=(SavePassword?"True":"False");
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"lastnews",null)).InnerText=lastNews;
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"lastrules",null)).InnerText=LastRules;
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"autoStartClient",null)).InnerText=(autoStartClient?"True":"False");
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"autoIngameLogin",null)).InnerText=(autoIngameLogin?"True":"False");
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"autoCloseConnect",null)).InnerText=(autoCloseConnect?"True":"False");
				String str="";
				foreach (byte b in LanguageSettings){
					// Any nonzero byte is written as 'd', so only the values 0 and 1 come back
					// unchanged through LoadConfig.
					str+=(b==0? 'e' : 'd');
				}
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"langsettings",null)).InnerText=str;
				el.AppendChild(user.CreateNode(XmlNodeType.Element,"logLevel",null)).InnerText=logLevel.ToString();
				user.Save(Path.Combine(userPath,Settings));
			}catch (Exception e) {LOGDEBUG("Exception beim speichern der user config:"+e.Message);}
			GlobalsLoaded=true;
			UserLoaded=true;
			ConfigChanged=false;
		}		
		//logging
		public static void LOG(String msg)
		{
			// Appends one "timestamp:message" line ending in CRLF, with no level check of its own.
			// The shared lock keeps concurrent calls in this process from interleaving their
			// appends.
			lock(loglock)
			{
			 File.AppendAllText(userPath+Path.AltDirectorySeparatorChar+"log.txt",DateTime.Now.ToString()+":"+msg+"\r\n"); 
			}
		}
		public static void LOGDEBUG(String msg)
		{
			// The same pattern gives INFO at 3, WARN at 2 and ERROR at 1.
			if (logLevel>=4) LOG("DEBUG:"+msg);
		}
		public static void LOGINFO(String msg)
		{
			if (logLevel>=3) LOG("INFO:"+msg);
		}
		public static void LOGWARN(String msg)
		{
			if (logLevel>=2) LOG("WARN:"+msg);
		}
		public static void LOGERROR(String msg)
		{
			if (logLevel>=1) LOG("ERROR:"+msg);
		}
		private static readonly Object loglock=new Object();
	}
}
