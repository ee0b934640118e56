/*
 * Protobuf enum of data sheet modes. Each OriginalName attribute keeps the schema name for its
 * value.
 */
using pbr = global::Google.Protobuf.Reflection;

namespace Ixletor.Db.XmlQueries {

    public enum FormularDatenblatt {
      /// <summary>
      /// Zero is what an unset proto3 enum field reads as.
      /// </summary>
      [pbr::OriginalName("FORMULAR_DATENBLATT_UNSPECIFIED")] Unspecified = 0,
      [pbr::OriginalName("FORMULAR_DATENBLATT_DEFAULT")] Default = 1,
      [pbr::OriginalName("FORMULAR_DATENBLATT_DATEN")] Daten = 2,
      [pbr::OriginalName("FORMULAR_DATENBLATT_AUSWAHL")] Auswahl = 3,
    }
}
