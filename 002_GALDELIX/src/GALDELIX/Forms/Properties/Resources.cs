namespace GALDELIX.Forms.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // посредством такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ресурса .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        // Переменная для кэширования используемого ResourceManager.
        private static System.Resources.ResourceManager resourceMan;

        // Переменная для переопределения текущего языкового стандарта для всех обращений
        //  к этому классу ресурса со строгой типизацией, выполняемых с помощью этого класса поиска ресурса.
        private static System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        ///   Создаем класс ресурса, к которому нет доступа, в связи с чем
        ///   по умолчанию используется конструктор.
        /// </summary>
        internal Resources()
        {
        }

        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new BlankImagesResourceManager("GALDELIX.Forms.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу со строгой типизацией, выполняемых с помощью этого класса поиска ресурса.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap antenna2
        {
            get
            {
                object obj = ResourceManager.GetObject("antenna2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap arrow_circle_double
        {
            get
            {
                object obj = ResourceManager.GetObject("arrow_circle_double", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap blue_document_table_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("blue_document_table_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap bullet_add_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("bullet-add-icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap bullet_add_icon_x16
        {
            get
            {
                object obj = ResourceManager.GetObject("bullet-add-icon-x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap change_password_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("change_password_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Com0Com_x32
        {
            get
            {
                object obj = ResourceManager.GetObject("Com0Com_x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Connect_x16
        {
            get
            {
                object obj = ResourceManager.GetObject("Connect_x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Connected_x16
        {
            get
            {
                object obj = ResourceManager.GetObject("Connected_x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap cross_white_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("cross_white_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap DB_9_2_32х32
        {
            get
            {
                object obj = ResourceManager.GetObject("DB_9_2_32х32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap device_and_hardware_w_64
        {
            get
            {
                object obj = ResourceManager.GetObject("device_and_hardware_w_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap DeviceInfo
        {
            get
            {
                object obj = ResourceManager.GetObject("DeviceInfo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap DevicePar5ams
        {
            get
            {
                object obj = ResourceManager.GetObject("DevicePar5ams", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap DeviceValues
        {
            get
            {
                object obj = ResourceManager.GetObject("DeviceValues", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap document_open
        {
            get
            {
                object obj = ResourceManager.GetObject("document_open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Epure_UFG_48x48
        {
            get
            {
                object obj = ResourceManager.GetObject("Epure_UFG_48x48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Eraser_icon_64
        {
            get
            {
                object obj = ResourceManager.GetObject("Eraser_icon_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap filetype_pdf_32x32
        {
            get
            {
                object obj = ResourceManager.GetObject("filetype_pdf_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Gas2
        {
            get
            {
                object obj = ResourceManager.GetObject("Gas2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap gnome_modem_32х32
        {
            get
            {
                object obj = ResourceManager.GetObject("gnome_modem_32х32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap help_book
        {
            get
            {
                object obj = ResourceManager.GetObject("help_book", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_info
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_info", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap information_italic_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("information_italic_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap maximize
        {
            get
            {
                object obj = ResourceManager.GetObject("maximize", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap next
        {
            get
            {
                object obj = ResourceManager.GetObject("next", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap options_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("options_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap play1hot_64
        {
            get
            {
                object obj = ResourceManager.GetObject("play1hot_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap print
        {
            get
            {
                object obj = ResourceManager.GetObject("print", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap print_32х32
        {
            get
            {
                object obj = ResourceManager.GetObject("print_32х32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap printer
        {
            get
            {
                object obj = ResourceManager.GetObject("printer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static byte[] ProtectedModules
        {
            get
            {
                object obj = ResourceManager.GetObject("ProtectedModules", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static System.Drawing.Bitmap refresh_48х48
        {
            get
            {
                object obj = ResourceManager.GetObject("refresh_48х48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap reports_stack_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("reports_stack_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap RTU2TCP_x32
        {
            get
            {
                object obj = ResourceManager.GetObject("RTU2TCP_x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap save
        {
            get
            {
                object obj = ResourceManager.GetObject("save", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap save_upload_all2
        {
            get
            {
                object obj = ResourceManager.GetObject("save_upload_all2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap search
        {
            get
            {
                object obj = ResourceManager.GetObject("search", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap settings
        {
            get
            {
                object obj = ResourceManager.GetObject("settings", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap signal
        {
            get
            {
                object obj = ResourceManager.GetObject("signal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap signal_Level_6
        {
            get
            {
                object obj = ResourceManager.GetObject("signal_Level_6", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap stock_help_book_open
        {
            get
            {
                object obj = ResourceManager.GetObject("stock_help_book_open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap stop1normalblue_64
        {
            get
            {
                object obj = ResourceManager.GetObject("stop1normalblue_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap tcp_ip_32_32
        {
            get
            {
                object obj = ResourceManager.GetObject("tcp_ip_32[32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Icon TDLogoF
        {
            get
            {
                object obj = ResourceManager.GetObject("TDLogoF", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Bitmap tick_circle_frame
        {
            get
            {
                object obj = ResourceManager.GetObject("tick_circle_frame", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap traffic_light_exclamation_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("traffic_light_exclamation_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap SolveNoLogo_НПО
        {
            get
            {
                object obj = ResourceManager.GetObject("SolveNoLogo_НПО", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ui_menu_blue_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("ui_menu_blue_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Icon UIFG_1
        {
            get
            {
                object obj = ResourceManager.GetObject("UIFG_1", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon Untitled___1
        {
            get
            {
                object obj = ResourceManager.GetObject("Untitled___1", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Bitmap Watch_icon
        {
            get
            {
                object obj = ResourceManager.GetObject("Watch_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap WriteToChip_64
        {
            get
            {
                object obj = ResourceManager.GetObject("WriteToChip_64", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Архив1
        {
            get
            {
                object obj = ResourceManager.GetObject("Архив1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Архив48
        {
            get
            {
                object obj = ResourceManager.GetObject("Архив48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Для_начального_экрана
        {
            get
            {
                object obj = ResourceManager.GetObject("Для_начального_экрана", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Накопление_данных
        {
            get
            {
                object obj = ResourceManager.GetObject("Накопление_данных", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Осциллограф_2
        {
            get
            {
                object obj = ResourceManager.GetObject("Осциллограф_2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Параметры48
        {
            get
            {
                object obj = ResourceManager.GetObject("Параметры48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Показания_прибора
        {
            get
            {
                object obj = ResourceManager.GetObject("Показания_прибора", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Показания48
        {
            get
            {
                object obj = ResourceManager.GetObject("Показания48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Состав_газа48
        {
            get
            {
                object obj = ResourceManager.GetObject("Состав_газа48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ТаблицаДанных
        {
            get
            {
                object obj = ResourceManager.GetObject("ТаблицаДанных", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Тренды
        {
            get
            {
                object obj = ResourceManager.GetObject("Тренды", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Тренды48
        {
            get
            {
                object obj = ResourceManager.GetObject("Тренды48", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
