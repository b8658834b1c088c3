/*
 * Loads the field mappings for one program and marks the mapped fields on that program's settings
 * while returning the mapping list. Rows come from the offline store when OffLine.Check is set and
 * from the Mobile_FieldMap table otherwise. For each row, the target field is looked up by table
 * ("To") and field name ("Field2") in pro.Fields and updated in place.
 */
using System.Collections.Generic;

namespace TalreVio
{
    public class FieldMap
    {               
        
        public string From { get; set; }
        public string To { get; set; }
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public bool IsKeyMap { get; set; }

        public static List<FieldMap> GetFieldMaps(ProgramSettings pro)
        {
            List<FieldMap> list = new List<FieldMap>();
            // Both sources yield rows as string-keyed dictionaries, so the loop below works the
            // same online and offline.
            var dt = OffLine.Check ? OffLine.GetFieldMap(pro.ProID) : DBHelper.GetDataList("select * from Mobile_FieldMap where ProID='{0}'", pro.ProID);
            foreach (var row in dt)
            {
                string tableName = row["To"];
                string keyName = row["Field2"];
                // A row whose target table or field is not in pro.Fields is skipped silently and
                // adds nothing to the list.
                if (pro.Fields.ContainsKey(tableName) && pro.Fields[tableName].ContainsKey(keyName))
                {
                    string mapField = row["Field1"];
                    var item = pro.Fields[tableName][keyName];
                    // Only the exact string "1" counts as value-only transfer; any other value,
                    // including empty, makes the field a foreign key.
                    bool _IsOnlyValueTran = row["IsOnlyValueTran"] == "1";
                    item.IsForeignKey = !_IsOnlyValueTran;
                    item.IsMapValue = true;
                    // Foreign-key fields are allowed to be blank. Value-only fields keep whatever
                    // IsAllowBlank they already had.
                    if(!_IsOnlyValueTran)
                        item.IsAllowBlank = true;
                    item.MapField = mapField;                    
                    list.Add(new FieldMap()
                    {
                        From = row["From"],
                        To = tableName,
                        Field1 = mapField,
                        Field2 = keyName,
                        IsKeyMap=item.IsForeignKey
                    });

                }
            }
            return list;
        }
    }
}
