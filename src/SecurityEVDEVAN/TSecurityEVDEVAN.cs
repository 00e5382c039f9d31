using System;

using SecurityEVDEVAN.InternetClient;
using SecurityEVDEVAN.License;
using SecurityEVDEVAN.Registration;

namespace SecurityEVDEVAN {
    /// <summary>
    /// Используется для регистрации расширение SecurityEVDEVAN, обеспечивает
    /// доступ к параметрам лицензии и соотстветвующим функционалом.
    /// </summary>
    public class TSecurityEVDEVAN {
        TInternetClient InternetClient;
        TLicense License;
        TRegistration RegistrationProgramm;

        /// <summary>
        /// Возвращает тип лицензии, которая используется.
        /// </summary>
        public ETypeLicense TypeLicense {
            // License exists only after Initialize; before that this getter dereferences null.
            get { return License.TypeLicense; }
        }

        public void Initialize(string FileName) {
            // All three objects share one TInternetClient. Calling Initialize again replaces all
            // of them.
            InternetClient = new TInternetClient();
            License = new TLicense(InternetClient);
            RegistrationProgramm = new TRegistration(InternetClient);
        }

        /// <summary>
        /// Выполняет регистрацию расширения на основе ключа, попытка регистрации
        /// Если ключ недействительный то происходит обнуление файла лицензии
        /// </summary>
        /// <returns>Возвращает результат регистрации.</returns>
        public bool Registration(string Key) {
            // Initialize must run first; a null License is the sign that it has not.
            if (License == null) {
                throw new Exception("Ошибка не проведена Initialize в TSecurityKSM");
            }

            return RegistrationProgramm.Register(License, Key);
        }

        /// <summary>
        /// Проверяет лицензию при необходимости выполняет обновления.
        /// Для получения полного кода ошибки нужно обратиться к свойству errorCodes класса Debug
        /// </summary>
        /// <returns>Если лицензия действительна возвращает истину, иначе неверно.</returns>
        public bool IsValid() {
            // Cleared first, so after IsValid returns, errorCodes holds only codes logged during
            // this check.
            Debug.errorCodes.Clear();
            Debug.Log("Check valid");

            if (License == null) {
                var e = new Exception("Ошибка не проведена Initialize в TSecurityKSM");

                Debug.LogException(e);
                throw e;
            }

            return License.IsValid();
        }

        /// <summary>
        /// Закрывает обращения консоли, завершает выполнение расширения.
        /// </summary>
        public void Dispose() {
            
        }
    }
}
