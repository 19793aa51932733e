/*
 * Holds one meter in two groups of fields: the six values the constructor takes from received
 * telegrams, and the plant record fields, which start as empty strings. SetSystemDevice and
 * SetNote write the plant fields. CompareSystemDevice and CompareNote test the same groups those
 * two setters write, field by field. SetSystemDevice also overwrites id, manufacturer and serial
 * number, but it leaves version, tInt and ts as the constructor set them.
 */
namespace HIDBootLoader
{
    /// <summary>
    /// A wireless M-Bus meter: what its telegrams give (serial number, manufacturer, version,
    /// transmission interval, time stamp) and what the plant keeps of it (owner, place, notes).
    /// </summary>
    internal class TWirelessDevice
    {
        private int id;
        private string serialNumber, manufacturer, version, tInt, ts;
        /// <summary>
        /// These start as "" rather than null, so every getter returns an empty string until a
        /// setter stores something else, which may itself be null.
        /// </summary>
        private string cognome = "", nome = "", nomeDispositivo = "", via = "", interno = "", citta = "", note = "", note1 = "", note2 = "";

        public TWirelessDevice(int id, string serialNumber, string manufacturer, string version, string tInt, string ts)
        {
            this.id = id;
            this.serialNumber = serialNumber;
            this.manufacturer = manufacturer;
            this.version = version;
            this.tInt = tInt;
            this.ts = ts;
        }

        public int getId() { return id; }
        public string getSerialNumber() { return serialNumber; }
        public string getManufacturer() { return manufacturer; }
        public string getVersion() { return version; }
        public string getTInt() { return tInt; }
        public string getTs() { return ts; }
        public string getCognome() { return cognome; }
        public string getNome() { return nome; }
        public string getNomeDispositivo() { return nomeDispositivo; }
        public string getVia() { return via; }
        public string getInterno() { return interno; }
        public string getCitta() { return citta; }
        public string getNote() { return note; }
        public string getNote1() { return note1; }
        public string getNote2() { return note2; }

        /// <summary>
        /// note1 and note2 are not touched here. They are written only by SetNote and compared only
        /// by CompareNote.
        /// </summary>
        public void SetSystemDevice(int id, string manufacturer, string serialNumber, string cognome, string nome, string nomeDispositivo, string via, string interno, string citta, string note)
        {
            this.id = id;
            this.manufacturer = manufacturer;
            this.serialNumber = serialNumber;
            this.cognome = cognome;
            this.nome = nome;
            this.nomeDispositivo = nomeDispositivo;
            this.via = via;
            this.interno = interno;
            this.citta = citta;
            this.note = note;
        }

        public void SetNote(string note1, string note2)
        {
            this.note1 = note1;
            this.note2 = note2;
        }

        /// <summary>True when every field equals the one given.</summary>
        public bool CompareSystemDevice(int id, string manufacturer, string serialNumber, string cognome, string nome, string nomeDispositivo, string via, string interno, string citta, string note)
        {
            // String == compares ordinally, and null equals only null. A record never set holds
            // "", so it is unequal to a null argument: cognome "" against null gives false.
            return this.id == id && this.manufacturer == manufacturer && this.serialNumber == serialNumber && this.cognome == cognome && this.nome == nome
                && this.nomeDispositivo == nomeDispositivo && this.via == via && this.interno == interno && this.citta == citta && this.note == note;
        }

        /// <summary>
        /// Same rule as CompareSystemDevice, for the two fields SetNote writes. A pair from the
        /// last SetNote call compares true.
        /// </summary>
        public bool CompareNote(string note1, string note2)
        {
            return this.note1 == note1 && this.note2 == note2;
        }
    }
}
