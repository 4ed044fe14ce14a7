using Newtonsoft.Json;
using DortaLix.Utils;

namespace DortaLix.Model
{
    /// <summary>
    /// Класс готовой формы. Содержит основные настройки.
    /// </summary>
    [JsonObject(ItemRequired = Required.Always)]
    public class FormSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormSettings"/> class.
        /// </summary>
        public FormSettings()
        {
            Js = string.Empty;
            Css = string.Empty;
            HideRibbon = false;
            ShowToolbar = false;
            // Horizontal spacing between fields, kept as a string.
            LineSpacing = "10";
            // "Default" matches the title part used for ids built when no form id is given.
            Title = "Default";
            Priority = 0;
            Permission = new PermissionModel();
            JSONForm = string.Empty;
            RenderForm = string.Empty;
            RedirectUrl = string.Empty;
            IsLibrary = false;
            AddCheckinBtn = false;
        }

        /// <summary>
        /// Генерирует строку с данными формы в формате JSON
        /// </summary>
        /// <returns>Строка в формате JSON</returns>
        public string GetJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Gets or sets the js.
        /// </summary>
        /// <value>
        /// The js.
        /// </value>
        public string Js { get; set; }

        /// <summary>
        /// Gets or sets the CSS.
        /// </summary>
        /// <value>
        /// The CSS.
        /// </value>
        public string Css { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [hide ribbon].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [hide ribbon]; otherwise, <c>false</c>.
        /// </value>
        public bool HideRibbon { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show toolbar].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show toolbar]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowToolbar { get; set; }

        /// <summary>
        /// Отступы по горизонтали между полями формы
        /// </summary>
        public string LineSpacing { get; set; }

        /// <summary>
        /// Унакальный идентификатор формы
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        public int Priority { get; set; }

        /// <summary>
        /// Флаг что форма для библиотеки
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public bool IsLibrary { get; set; }

        /// <summary>
        /// Флаг что кнопка сохранения вернёт состояние файла в Checked in.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public bool AddCheckinBtn { get; set; }

        /// <summary>
        /// Редирект после сохранения формы, если нужно.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public string RedirectUrl { get; set; }

        /// <summary>
        /// Gets or sets the permission.
        /// </summary>
        /// <value>
        /// The permission.
        /// </value>
        public PermissionModel Permission { get; set; }
        /// <summary>
        /// The stored JSON holds the compressed text; the public JSONForm property compresses on
        /// set and decompresses on get, so serialized settings never carry the raw form.
        /// </summary>
        private string _jsonForm;
		
		/// <summary>
		/// Описание формы в формате JSON сжатое
		/// </summary>
		[JsonProperty()]
		private string _JSONForm
		{
			get
			{
				return this._jsonForm;
			}
			set
			{
				this._jsonForm = value;
			}
		}

        /// <summary>
        /// JsonIgnore wins here, so this property is never serialized and the Required attribute
        /// has no effect.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        [JsonIgnore]
        public string JSONForm
        {
            get
            {
                return StringCompressor.DecompressString(_JSONForm);
            }
            set
            {
                _JSONForm = StringCompressor.CompressString(value);
            }
        }

        private string _renderForm;

        /// <summary>
        /// Сгенерированный xml код формы
        /// </summary>
        [JsonProperty()]
        private string _RenderForm
        {
            get
            {
                return this._renderForm;
            }
            set
            {
                this._renderForm = value;
            }
        }
        /// <summary>
        /// Same pattern as JSONForm: only the compressed _RenderForm is serialized.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        [JsonIgnore]
        public string RenderForm
        {
            get
            {
                return StringCompressor.DecompressString(_RenderForm);
            }
            set
            {
                _RenderForm = StringCompressor.CompressString(value);
            }
        }
    }
}
