function ZZEvent(s)
{
	document.frmGlobal.ZZEventStatus.value = s;
	document.frmGlobal.submit();
}

function ZZPage(name, n)
{
	document.frmGlobal[name + '_PAGE'].value = n;
	document.frmGlobal.submit();
}

function llViewer(layout, uid, fileUrl)
{
	if(fileUrl != '')
	{
		window.open('PrintableDocument.ashx?Txt_UID_CODE=' + uid + '&Txt_FileURL=' + fileUrl, 'ZZViewer');
	}
}

function ZZXWindow()
{
	window.focus();
}

function RefreshData(code, mode, field)
{
	ZZEvent('SEARCH');
}

function ZZBrowser(activeField, field)
{
	window.open('Browser.ashx?ACTIVE_FIELD=' + activeField + '&Txt_FIELD=' + field + '&Txt_Value=' + encodeURIComponent(document.getElementById(field).value), 'ZZBrowser');
}

function ZZPick(field, value)
{
	window.opener.document.getElementById(field).value = value;
	window.close();
}
