/*
 * Singleton that loads the menu text XML from Resources at Start and looks up texts by id and
 * language. It also picks a TextMeshPro font per language. Text lookups need LoadTexts to have
 * succeeded first, which TextsLoaded reports.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Xml;

namespace SelveRa.EvbeLia
{
	public class UITextsManager : MonoBehaviour
	{

		#region Variables

		public static UITextsManager Instance;
		public bool TextsLoaded { get; private set; }

		[SerializeField] private TMP_FontAsset _defaultFont;
		[System.Serializable]
		public struct FontForLanguage
		{
			public SettingsStatus.Language Language;
			public TMP_FontAsset Font;
		}

		[SerializeField] private List<FontForLanguage> _fontForLanguages = new List<FontForLanguage>();

		private XmlDocument _menuTextsDocument;
		private const string MENU_TEXTS_FILE = "MenuXML/Menu";

		#endregion

		#region Unity Events

		void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
			}
			else 
			{
				// A second instance destroys its own GameObject, leaving Instance on the first.
				Destroy (this.gameObject);
			}

			TextsLoaded = false;
		}

		void Start()
		{
			LoadTexts();
		}

		#endregion

		#region Public methods

		public void LoadTexts()
		{
			try
			{
				_menuTextsDocument = new XmlDocument();
				_menuTextsDocument.LoadXml((Resources.Load(MENU_TEXTS_FILE) as TextAsset).text);
				TextsLoaded = true;
			}
			catch (System.Exception e)
			{
				// A missing asset or malformed XML ends up here and leaves TextsLoaded false.
				Debug.LogWarning("Error on opening menu texts: " + e.Message);
			}
			
		}

		public string GetTextMenu(string id)
		{

			string languageString = GameManager.Instance.CurrentLanguage.ToString();
			// The enum name is the XML element name: for language value X and id "title", the path
			// is /languages/X/text[@id='title']. An unknown id makes SelectSingleNode return null,
			// and InnerText then throws.
			return _menuTextsDocument.SelectSingleNode("/languages/" + languageString + "/text[@id='" + id + "']").InnerText;

			
		}

		public string GetTextMenu(string id, SettingsStatus.Language languageEnum)
		{
			string languageString = languageEnum.ToString();
			return _menuTextsDocument.SelectSingleNode("/languages/" + languageString + "/text[@id='" + id + "']").InnerText;
		}

		public TMP_FontAsset GetFontForLanguage(SettingsStatus.Language language)
		{
			// The first matching entry wins; languages with no entry get _defaultFont.
			foreach(FontForLanguage fontForL in _fontForLanguages)
			{
				if (fontForL.Language == language)
				{
					return fontForL.Font;
				}
			}
			return _defaultFont;
		}

		public TMP_FontAsset GetFontForCurrentLanguage()
		{
			return GetFontForLanguage(GameManager.Instance.CurrentLanguage);
		}

		#endregion

	}
}
