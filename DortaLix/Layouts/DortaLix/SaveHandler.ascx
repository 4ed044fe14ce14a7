<%@ Control Language="C#" Inherits="DortaLix.CONTROLTEMPLATES.DortaLix.SaveHandler" %>
