using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;

using TCPNET;
using TELNEBEX;

namespace SecurityEVDEVAN.Registration {
    /// <summary>
    /// Управляет логикой ключей и их конвертацией
    /// </summary>
    public class TKeyWork
    {
        /// <summary>
        /// На этой таблице заснован алгоритм встраивания зашифрованного ключа.
        /// ВОЗМОЖНЫ ИЗМЕНЕНИЯ! Но рекомендуется не менять ни одной позиции. Можно лишь добавлять новые.
        /// </summary>
        protected List<Char> keytable = new List<Char>();

        /// <summary>
        /// Создает экземпляр для декодирования ключей и проверки правильности ключей
        /// </summary>
        public TKeyWork()
        {
            // Table order is fixed: digits at 0–9, 'A'–'Z' at 10–35, 'a'–'z' at 36–61, 62 entries
            // in all. Check characters, derived groups and dates all depend on these positions, so
            // reordering invalidates every issued key.
            for (byte c = (byte)'0'; c < (byte)'9' + 1; c++)
            {
                keytable.Add((char)c);
            }

            for (byte c = (byte)'A'; c < (byte)'Z' + 1; c++)
            {
                keytable.Add((char)c);
            }

            for (byte c = (byte)'a'; c < (byte)'z' + 1; c++)
            {
                keytable.Add((char)c);
            }
        }

        public enum KeyType
        {
            Online = 0,
            Offline = 1,
            Demo = 2
        }

        /// <summary>
        /// Функция декодирования ключа 
        /// </summary>
        /// <param name="key">Входной ключ для декодирования</param>
        /// <param name="keyType">Выходной параметр типа ключа: onlinekey - онлайн, не false- оффлайн</param>
        /// <param name="Date">Выходной параметр даты создания ключа</param>
        /// <returns>Успех (true) или ошибка (false)</returns>
        public bool ReadKey(byte[] key, out KeyType keyType, out DateTime Date)
        {
            // Byte layout read here: 0 type, 0–3/8–11/16–19 source groups, 4–7/12–15/24–27 their
            // derived groups, 20–23 date, 28–31 check characters. The array must hold at least 32
            // bytes.
            keyType = KeyType.Offline;
            Date = new DateTime();
            // Bytes hold character codes of the key text, so they are compared with the characters
            // '0', '1' and '2'.
            if (key[0] == '1')
            { //онлайн
                keyType = KeyType.Online;
            }
            else if (key[0] == '2')
            { //демо
                keyType = KeyType.Demo;
            }
            else if (key[0] == '0')
            { //оффлайн
                keyType = KeyType.Offline;
            }
            else
            {
                return false;
                
            }
            // определяем подлинность ключа по первым 28-ми цифрам
            bool IsOnline = keyType == KeyType.Online || keyType == KeyType.Demo;
            byte[] TestBits = new byte[28]; Array.Copy(key, 0, TestBits, 0, 28);
            byte[] hash = MD5Hash(TestBits);

            // hash[0] / 10 is 0..25 and % 10 is 0..9, so the index always falls inside the table.
            // For example, hash[0] = 123 gives keytable[12] = 'C' and keytable[3] = '3'.
            int id1 = (int)keytable[hash[0] / 10];
            int id2 = (int)keytable[hash[0] % 10];
            int id3 = (int)keytable[hash[7] / 10];
            int id4 = (int)keytable[hash[7] % 10];

            if ((byte)id1 != key[28] || (byte)id2 != key[29] || (byte)id3 != key[30] || (byte)id4 != key[31])
            {
                return false;
            }

            // The date bytes also lie inside the 28 hashed bytes, so altering the date also breaks
            // the check characters.
            byte[] Date_Bytes = new byte[4]; Array.Copy(key, 20, Date_Bytes, 0, 4);

            byte[] key0 = new byte[4], key1 = new byte[4], key2 = new byte[4];
            Array.Copy(key, 0, key0, 0, 4);
            Array.Copy(key, 8, key1, 0, 4);
            Array.Copy(key, 16, key2, 0, 4);

            //  получаем производные ключи для декодирования предпоследних 16 цифр входного ключа
            byte[] subkey0 = GenerateSubKey(key0, Date_Bytes, IsOnline);
            byte[] subkey1 = GenerateSubKey(key1, Date_Bytes, IsOnline);
            byte[] subkey2 = GenerateSubKey(key2, Date_Bytes, IsOnline);
         
            //сравниваем ключи
            byte[] subkey0r = new byte[4], subkey1r = new byte[4], subkey2r = new byte[4];
            Array.Copy(key, 4, subkey0r, 0, 4);
            Array.Copy(key, 12, subkey1r, 0, 4);
            Array.Copy(key, 24, subkey2r, 0, 4);

            // All three derived groups must match; one mismatch rejects the whole key.
            if ((!CompareArrays(subkey0r, subkey0)) || (!CompareArrays(subkey1r, subkey1)) || (!CompareArrays(subkey2r, subkey2)))
            {
                return false;
            }

            // The date is decoded only after every check has passed. It can still throw if a
            // component is out of range.
            Date = ReadDate(Date_Bytes);
            return true;
        }

        /// <summary>
        /// Функция вычисляет MD5 хеш для блока данных.
        /// </summary>
        /// <param name="SourceData">исходный блок данных</param>
        /// <returns>MD5-хеш блока данных</returns>
        protected byte[] MD5Hash(byte[] SourceData)
        {
            byte[] Result = null;   
            using (MD5 md5 = MD5.Create())
            {
                Result = md5.ComputeHash(SourceData);
            }
                return Result;
        }

        /// <summary>
        /// Функция генерации производного ключа.
        /// </summary>
        /// <param name="OrigKey">исходный ключ лицензии сервера 4 байта.</param>
        /// <param name="date">Дата лицензии в закодированном виде, 4 байта.</param>
        /// <param name="IsOnline">Определяет тип производимого производного ключа, если IsOnline == true то онлайн если нет то оффлайн</param>
        /// <returns>Производный ключ для декодирования 4 байта.</returns>
        protected byte[] GenerateSubKey(byte[] OrigKey, byte[] date, bool IsOnline)
        {
            byte[] result = new byte[4];
            // индексы каждой из цифр лицензионного ключа в таблице.
            int index4 = FindInKeyTable((char)OrigKey[0]);
            int index3 = FindInKeyTable((char)OrigKey[1]);
            int index2 = FindInKeyTable((char)OrigKey[2]);
            int index1 = FindInKeyTable((char)OrigKey[3]);
            // An index of 0 ('0') or -1 (character absent from the table) is raised to 1, so it
            // cannot zero or negate the product.
            if (index4 <= 0)
            {
                index4 = 1;
            }
            if (index3 <= 0)
            {
                index3 = 1;
            }
            if (index2 <= 0)
            {
                index2 = 1;
            }
            if (index1 <= 0)
            {
                index1 = 1;
            }
            byte[] MD5dates = MD5Hash(date);
            // контрольная сумма даты производства лицензии
            int SumLicense = MD5dates[0] * 1000 + MD5dates[1] * 100 + MD5dates[2] * 10 + MD5dates[3];
            // значение ключа
            int ValueKey = (index4 * index3 * index2 * index1) + SumLicense;
            // Worst case (61^4 + 283305) × 2 = 28,258,292, which still fits in int.
            if (IsOnline)
            {
                ValueKey *= 2;
            }

            // Splits ValueKey into two-digit decimal groups. For example, 12,345,678 gives value1
            // = 12, value2 = 34, value3 = 56, value4 = 78. Each group is 0..99.
            int value4 = ValueKey % 100;
            int value3 = (ValueKey % 10000) / 100;
            int value2 = (ValueKey % 1000000) / 10000;
            int value1 = (ValueKey % 100000000) / 1000000;

            // Groups 62..99 wrap once by subtracting the table size and land on 0..37. No group
            // reaches 124, so one subtraction is enough.
            if (value1 < keytable.Count)
            {
                result[0] = (byte)keytable[value1];
            }
            else
            {
                result[0] = (byte)keytable[value1 - keytable.Count];
            }

            if (value2 < keytable.Count)
            {
                result[1] = (byte)keytable[value2];
            }
            else
            {
                result[1] = (byte)keytable[value2 - keytable.Count];
            }

            if (value3 < keytable.Count)
            {
                result[2] = (byte)keytable[value3];
            }
            else
            {
                result[2] = (byte)keytable[value3 - keytable.Count];
            }

            if (value4 < keytable.Count)
            {
                result[3] = (byte)keytable[value4];
            }
            else
            {
                result[3] = (byte)keytable[value4 - keytable.Count];
            }

            return result;
        }


        /// <summary>
        /// Преобразует дату даты производства лицензии из 4х байт в структуру Date
        /// </summary>
        /// <param name="dat">4 байта с зашифрованной датой лицензии</param>
        /// <returns>Структура с датой лицензии</returns>
        protected DateTime ReadDate(byte[] dat)
        {
            // Each date character is its table index minus 17; for example, 'I' (index 18) gives
            // 1. A character missing from the table yields -18, and invalid parts make the
            // DateTime constructor throw.
            int day = FindInKeyTable((char)dat[0]) - 17;
            int month = FindInKeyTable((char)dat[1]) - 17;
            int year = (FindInKeyTable((char)dat[2]) - 17) * 10 + (FindInKeyTable((char)dat[3]) - 17);

            return new DateTime(year + 2000, month, day);
        }

        /// <summary>
        /// Функция декодирования ключа. Перегрузка функции
        /// </summary>
        /// <param name="key">Входной ключ для декодирования</param>
        /// <param name="keyType">Выходной параметр типа ключа: onlinekey - онлайн, не false- оффлайн</param>
        /// <param name="Date">Выходной параметр даты создания ключа</param>
        /// <returns>Успех (true) или ошибка (false)</returns>
        public bool ReadKey(string key, out KeyType keyType, out DateTime Date)
        {
            keyType = KeyType.Offline;
            Date = new DateTime();
            // Only strings of exactly 32 characters are accepted; null or any other length returns
            // false with default outputs.
            if (key == null || key.Length != 32)
            {
                return false;
            }
            byte[] mykey = new byte[32];
            for (int i = 0; i < 32; i++)
            {
                // The cast keeps only the low 8 bits of each char.
                mykey[i] = (byte)key[i];
            }
            return ReadKey(mykey, out keyType, out Date);
        }

        /// <summary>
        /// Находит в таблице замены символ, хранящийся в ключе, и возвращает индекс
        /// </summary>
        /// <param name="symbol">Зашифрованный символ ключа</param>
        /// <returns>Индекс из таблицы индексов символа</returns>
        protected int FindInKeyTable(char symbol)
        {
            // Linear search that returns the first match, or -1 if absent. Callers treat -1
            // differently: GenerateSubKey raises it to 1, while ReadDate turns it into -18.
            for (int i = 0; i < keytable.Count; i++)
            {
                if (keytable[i] == symbol)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Сравнивает два массива моноблоков
        /// </summary>
        /// <param name="Array0">Первый массив моноблоков</param>
        /// <param name="Array1">Второй массив моноблоков</param>
        /// <returns>Идентичен (true) или не идентичен (false)</returns>
        protected bool CompareArrays(byte[] Array0, byte[] Array1)
        {
            // Compares only Array0.Length elements. Callers pass two 4-byte arrays.
            for (int i = 0; i < Array0.Length; i++) if (Array0[i] != Array1[i]) return false;
            return true;
        }

    }
}
