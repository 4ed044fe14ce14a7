<%@ Page Language="C#" MasterPageFile="~/_layouts/15/application.master" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <WebPartPages:WebPartZone ID="Main" runat="server" />
</asp:Content>
