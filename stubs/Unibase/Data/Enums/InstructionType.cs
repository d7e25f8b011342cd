namespace Unibase.Data.Enums
{
    /// <summary>Stand-in (Unibase platform): how a piece of SQL is run. Procedure calls a stored
    /// procedure by name; every other member runs the text as it is.</summary>
    public enum InstructionType
    {
        Text, Sql, SqlText, SQLText, SQL, Select, Read, Query, QueryString, SqlQuery, SqlSelect, Direct,
        Parameterized, DML, Delete, Update, TsqlStatement, Select_Dynamic, Procedure, StoredProcedure
    }
}
