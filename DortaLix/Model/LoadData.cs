namespace DortaLix.Model
{
    /// <summary>
    /// Класс используется для возвращения на клиент
    /// </summary>
    public class LoadData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadData"/> class.
        /// </summary>
        public LoadData()
        {
            JSONFields = string.Empty;
            Settings = new FormSettings();
        }

        private string _JSONFields;

        /// <summary>
        /// Gets or sets the JSON fields.
        /// </summary>
        /// <value>
        /// The JSON fields.
        /// </value>
        public string JSONFields
        {
            get
            {
                return this._JSONFields;
            }
            set
            {
                this._JSONFields = value;
            }
        }

        private FormSettings _Settings;

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public FormSettings Settings
        {
            get
            {
                return this._Settings;
            }
            set
            {
                this._Settings = value;
            }
        }
    }
}
