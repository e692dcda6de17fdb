/*
 * Holds the program's settings and license state as static fields, which the rest of the program
 * reads and writes directly. Settings come either from a binary file through ImportSettings or
 * from an XML file through LoadSettings. Both paths end by calling CreateTextItemsIfRequired, so
 * textItems is never null afterwards and holds at least five entries. Fields without an
 * initializer keep their type defaults until one of these loaders assigns them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows; //Point
using System.Windows.Media;
using FontFamily=System.Windows.Media.FontFamily;

namespace TelePrompter
{
    class Data
    {
        public static string emptyCode = @"0000-0000-0000-0000-0000-0000-0000-0000";
        public static string licenseCode;
        public static string activationCode;
        public static string installDateEncrypted;

        public static string contactUrl           = @"http://www.vendor.example/index.php/contact";
        public static string buyUrl               = @"http://www.vendor.example/index.php/purchase";
        public static string activateLicenseUrl   = @"http://www.vendor.example/query_processor.php";
        public static string queryVersionUrl      = @"http://www.vendor.example/teleprompter/versioninfo_tp.xml";
        public static string downloadUrl          = @"http://www.vendor.example/download/setup_teleprompter.exe";

        public static Point position;
        public static Size windowSize;
        public static bool topmost;
        public static Color bgColor = Colors.White;
        public static Color markerColor = Colors.Red;
        public static System.Drawing.Font font = new System.Drawing.Font("Tahoma", 50, System.Drawing.FontStyle.Regular);
        public static FontInfo fontInfo;
        public static int lineHeight;
        public static int margin = 2;
        public static int speed = 5;
        public static bool endless = true;
        public static bool mirror;
        public static bool pauseOnMouseOver;
        public static bool showPercentage = true;
        public static int markerLines = 2;
        public static int textIndex;
        public static int transparency;
        public static Theme theme;
        public static HudAnimation hudAnimation;
        public static Alignment textAlignment;
        
        public static List<TextInfo> textItems;

        public static string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelePrompter");
        public static string settingsPath = Path.Combine(dataFolder, "settings.dat");
        public static string xmlSettingsPath = Path.Combine(dataFolder, "settings.xml");
        public static string helpPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "help", "index.html");

        public static double[] factors = new double[2] { 1, 1 };  // horizontal scaling factor 
        public static Point settingsWindowPosition;  //gespeicherte Position des Einstellungsfensters
        public static System.Windows.Media.Effects.DropShadowEffect shadow = null;  //gemeinsam genutzter DropShadowEffect

        /// <summary>
        /// Reads settings.dat and returns false, without changing any field, if the file is missing
        /// or cannot be deserialized as ProgramSettings; returns true once every value has been
        /// copied.
        /// </summary>
        public static bool ImportSettings()
        {
            FileInfo fi = new FileInfo(settingsPath);
			if (!fi.Exists)
				return false;

			// The stream is opened outside the try, so the finally block still closes it when the
			// catch returns false.
			Stream stream = File.Open(fi.FullName, FileMode.Open);
            BinaryFormatter bin = new BinaryFormatter();
			ProgramSettings settings = null;
			try
			{
				settings = (ProgramSettings)bin.Deserialize(stream);
			}
			catch
			{				
				return false;
			}
			finally
			{
				stream.Close();
			}

			// These assignments run only after deserialization succeeds, so a failed import leaves
			// the earlier values or defaults in place.
			position = new Point(settings.position.X, settings.position.Y);
			windowSize = new Size(settings.windowSize.Width, settings.windowSize.Height);
			topmost = settings.topmost;
			bgColor = Functions.ColorFromDrawingColor(settings.bgColor);
			var textColor = Functions.ColorFromDrawingColor(settings.textColor);
			font = settings.font;
			lineHeight = settings.lineHeight;
			margin = settings.margin;
			speed = settings.speed;
			endless = settings.endless;
			mirror = settings.mirror;
			showPercentage = settings.showPercentage;
			pauseOnMouseOver = settings.pauseOnMouseOver;
			// A markerLines of 0 also serves as the "marker off" state, so the separate showMarker
			// flag is not kept.
			markerLines = settings.showMarker ? settings.markerLines : 0;
			textIndex = settings.textIndex;
			transparency = settings.transparency;
			textItems = settings.textItems;
			licenseCode = settings.licenseCode;
			var textBrush = new SolidColorBrush(textColor);
			// Only the family name, size and bold flag carry over from the stored font; the style
			// and stretch are always normal.
			fontInfo = new FontInfo(new FontFamily(font.FontFamily.Name), font.Size, FontStyles.Normal, FontStretches.Normal,
			 font.Bold ? FontWeights.Bold : FontWeights.Normal, textBrush);
			// Alignment is stored as an integer; Enum.ToObject converts even values that match no
			// defined member without throwing.
			textAlignment = (Alignment)Enum.ToObject(typeof(Alignment), settings.alignment);
			CreateTextItemsIfRequired();

			return true;
        }

        /// <summary>
        /// Reads settings.xml only when it exists. Afterwards fontInfo falls back to the default if
        /// it is still null, and the text list is padded.
        /// </summary>
        public static void LoadSettings()
        {
            FileInfo fi = new FileInfo(xmlSettingsPath);
            Console.WriteLine("正在加载数据从 "+ xmlSettingsPath + (fi.Exists ? " (文件已存在)" : " (文件不存在)"));     
            if (fi.Exists)
                InOut.LoadSettingsFromXml(null);
            
            if (fontInfo == null)
                fontInfo = FontInfo.DefaultFontInfo;
            
            CreateTextItemsIfRequired();
        }

        /// <summary>
        /// Pads textItems to five entries but never removes any. For example, with two loaded
        /// items, items with ids 2, 3 and 4 are appended; with seven items, nothing changes.
        /// </summary>
        private static void CreateTextItemsIfRequired()
        {
            if (textItems == null)
            {
                textItems = new List<TextInfo>();
            }
            const int num = 5;
            for (int i = textItems.Count; i < num; ++i)
            {
                // The id equals the item's list position at creation, while the demo text shows i
                // + 1, so ids 0–4 display as 1–5.
                var ti = new TextInfo() { id = i };
                ti.text = "* * *\r\n欢迎使用 TelePrompter!\r\n\r\n这是一些演示文本 " + (i + 1) + ".\r\n您可在程序设置中输入文本或从文本文件中加载内容.";
                textItems.Add(ti);
            }
        }
    }
}
