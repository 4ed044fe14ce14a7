<%@ WebHandler Language="C#" Class="DortaLix.Layouts.DortaLix.FormSettingsExportHandler" %>
