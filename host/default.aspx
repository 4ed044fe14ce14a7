<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head><title>Site</title></head>
<body>
  <h1>Site</h1>
  <% foreach (SPList list in SPContext.Current.Web.Lists) { %>
  <h2><%= HttpUtility.HtmlEncode(list.Title) %></h2>
  <ul>
    <li><a href="/_layouts/15/DortaLix/Builder.aspx?SPListId=<%= list.ID %>">Form builder</a></li>
    <% foreach (SPContentType ct in list.ContentTypes) { %>
    <li><%= HttpUtility.HtmlEncode(ct.Name) %>:
      <a href="<%= string.IsNullOrEmpty(ct.NewFormUrl) || ct.NewFormUrl.StartsWith("_layouts") ? list.DefaultNewFormUrl : ct.NewFormUrl %>?ContentTypeId=<%= ct.Id %>">New</a>
      <% foreach (SPListItem item in list.Items) { if (item.ContentTypeId != ct.Id) continue; %>
      <a href="<%= string.IsNullOrEmpty(ct.EditFormUrl) ? list.DefaultEditFormUrl : ct.EditFormUrl %>?ID=<%= item.ID %>">Edit <%= HttpUtility.HtmlEncode(item.Name) %></a>
      <a href="<%= string.IsNullOrEmpty(ct.DisplayFormUrl) ? list.DefaultDisplayFormUrl : ct.DisplayFormUrl %>?ID=<%= item.ID %>">Display <%= HttpUtility.HtmlEncode(item.Name) %></a>
      <% if (item.File != null && item.File.CheckOutType != SPCheckOutType.None) { %>(checked out)<% } %>
      <% } %>
    </li>
    <% } %>
  </ul>
  <% } %>
</body>
</html>
