using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace Scorpion.Templates
{
	/// <summary>
	/// Represents the Template model
	/// </summary>
	public class Template
	{
		/// <summary>
		/// Gets or sets the Template name
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Gets or sets the Template description
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Gets or sets the Template file path
		/// </summary>
		public string FilePath { get; set; }

		/// <summary>
		/// Opens and creaates a new Template object from the specified file
		/// </summary>
		/// <param name="filePath">Template file path</param>
		/// <returns>Template</returns>
		private static Template create(string filePath)
		{
			Template template = null;

			using (var xmlReader = XmlReader.Create(filePath))
			{
				var document = new XPathDocument(xmlReader);
				var navigator = document.CreateNavigator();
				navigator.MoveToRoot();
				// Only files whose root element is ConfigurationValues become templates; any other
				// XML yields null, which the search filters out.
				if (navigator.MoveToChild("ConfigurationValues", string.Empty))
				{
						template = new Template
								{
										Name = Path.GetFileNameWithoutExtension(filePath),
										FilePath = filePath
								};

						// Description is optional and stays null when the element is absent.
						if (navigator.MoveToChild("Description", string.Empty))
						{
								template.Description = navigator.Value;
								navigator.MoveToParent();
						}
						navigator.MoveToParent();
				}
			}

			return template;
	}

		public static string CURRENT { get { return Path.Combine(Template.DIR, "Current.xml"); } }
		/// <summary>
		/// Templates live in a folder under the user profile, named by the TemplatesDirectory
		/// setting.
		/// </summary>
		public static string DIR { get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Northwind Apps", Properties.Settings.Default.TemplatesDirectory); } }

		public static void Init()
		{
			if (!Directory.Exists(DIR))
				Directory.CreateDirectory(DIR);
		}

		/// <summary>
		/// Searches the Profiles directory for Templates
		/// </summary>
		/// <returns>Templates paths</returns>
		public static Template[] SearchTemplates()
		{
			return SearchTemplates(Template.DIR);
		}
		/// <summary>
		/// Searches the specified directory path for Templates
		/// </summary>
		/// <param name="directory">The directory to search</param>
		/// <returns>Templates paths</returns>
		public static Template[] SearchTemplates(string directory)
		{
			if (string.IsNullOrEmpty(directory))
				throw new System.ArgumentNullException("directory");

			// Subfolders are searched too; a malformed XML file throws from the reader and aborts
			// the whole search.
			return Directory.GetFiles(directory, "*.xml", SearchOption.AllDirectories).Select(create).Where((template) => null != template).ToArray();
		}
	}
}
