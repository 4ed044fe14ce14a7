<%@ Page Language="C#" Inherits="DortaLix.Layouts.DortaLix.Builder" MasterPageFile="~/_layouts/15/application.master" %>
<asp:Content ContentPlaceHolderID="PlaceHolderAdditionalPageHead" runat="server">
  <script type="text/javascript">
    window.json_fields = <%= json_fields %>;
    window.json_form = <%= json_form %>;
    window.json_settings_form = <%= json_settings_form %>;
    window.json_siteGroups = <%= json_siteGroups %>;
    window.formType = "<%= HttpUtility.JavaScriptStringEncode(formType) %>";
    window.listName = "<%= HttpUtility.JavaScriptStringEncode(listName) %>";
    window.changeType = function (target, argument) {
      var form = document.forms[0];
      form.__EVENTTARGET.value = target;
      form.__EVENTARGUMENT.value = argument;
      form.submit();
    };
    window.exportSettings = function () {
      var form = document.createElement("form");
      form.method = "post";
      form.action = "FormSettingsExportHandler.ashx";
      var values = { Settings: document.getElementById("<%= settings.ClientID %>").value, NameFile: window.listName + " " + window.formType };
      for (var name in values) {
        var input = document.createElement("input");
        input.type = "hidden";
        input.name = name;
        input.value = encodeURIComponent(values[name]);
        form.appendChild(input);
      }
      document.body.appendChild(form);
      form.submit();
    };
    window.importSettings = function (input) {
      var reader = new FileReader();
      reader.onload = function () {
        document.getElementById("<%= importData.ClientID %>").value = reader.result;
        window.changeType("importPostbackId", "");
      };
      reader.readAsText(input.files[0]);
    };
  </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <input type="hidden" name="__EVENTTARGET" value="" />
  <input type="hidden" name="__EVENTARGUMENT" value="" />
  <asp:HiddenField ID="selectedForm" runat="server" />
  <asp:HiddenField ID="settings" runat="server" />
  <asp:HiddenField ID="jsonForm" runat="server" />
  <asp:HiddenField ID="render" runat="server" />
  <asp:HiddenField ID="importData" runat="server" />
  <asp:PlaceHolder ID="License" runat="server" />
  <asp:PlaceHolder ID="MainBuilder" runat="server">
    <div id="designer" class="<%= disabledDiv %>">
      <h2><%= HttpUtility.HtmlEncode(listName) %>: <%= HttpUtility.HtmlEncode(formType) %></h2>
      <p>Layout (form markup):</p>
      <textarea rows="12" cols="100" onchange="document.getElementById('<%= render.ClientID %>').value = this.value; document.getElementById('<%= jsonForm.ClientID %>').value = JSON.stringify(this.value);"></textarea>
      <p>
        <label><input type="checkbox" id="toEdit" /> Edit</label>
        <label><input type="checkbox" id="toNew" /> New</label>
        <label><input type="checkbox" id="toDisplay" /> Display</label>
        <button type="button" onclick="changeType('savePostbackId', JSON.stringify({ EditForm: toEdit.checked, NewForm: toNew.checked, DisplayForm: toDisplay.checked }))">Save</button>
        <button type="button" onclick="var t = prompt('Layout title'); if (t) changeType('newLayoutPostbackId', t)">Save as layout</button>
        <button type="button" onclick="changeType('deleteLayoutPostbackId', '')">Delete layout</button>
        <button type="button" onclick="changeType('resetPostbackId', '')">Reset</button>
        <button type="button" onclick="changeType('resetAllPostback', '')">Reset all</button>
        <button type="button" onclick="exportSettings()">Export</button>
        <input type="file" onchange="importSettings(this)" />
      </p>
    </div>
  </asp:PlaceHolder>
</asp:Content>
