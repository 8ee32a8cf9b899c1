/*
 * A table of an MCP tool's result: its field names and one row of values per record, in the
 * fields' order. Tables point to each other's rows by ref values.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools;

public record McpTableModel(string[] Fields, object?[][] Rows);
