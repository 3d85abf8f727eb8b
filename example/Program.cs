// Reads a submission file, creates it in the database "uniform" and finds it again by both keys.
// Arguments: the file and the document type (1 to 4: FP, BN, RC, RWD).
using System;
using System.IO;
using GALRENO.CentralServices.SC;
using GALRENO.CentralServices.SC.Authentication;
using GALRENO.Modules.SAP;

AuthenticationCredentials credentials = new AuthenticationCredentials();
credentials.DatabaseID = "uniform";
credentials.CurrentUniformUser = new UniformUser();
credentials.CurrentUniformUser.Name = "example";

SAPApplication submission = SAPApplication.CreateFromXML(File.ReadAllText(args[0]), int.Parse(args[1]));
using (SAPManager manager = new SAPManager(credentials))
{
	string appNo = manager.CreateSAPApplication(submission);
	if (appNo == string.Empty)
	{
		Console.WriteLine("Not created: a field is too long.");
		return 1;
	}
	SAPApplication byAppNo = manager.GetSAPApplicationByAppNo(appNo);
	SAPApplication found = manager.GetSAPApplicationBySubID(byAppNo.SubID);
	Console.WriteLine("Application number: " + found.APPNO);
	Console.WriteLine("SubID: " + found.SubID);
	Console.WriteLine("Status: " + found.BCSPSTAT);
	Console.WriteLine("Received: " + found.DATETIMERECEIVED.ToString("yyyy-MM-dd HH:mm:ss"));
	Console.WriteLine("Type: " + found.APPLICATION_TYPE);
	Console.WriteLine("Applicant: " + found.APP_NAME);
	Console.WriteLine("Site address: " + found.LOC_ADDRESS.Replace("\r\n", ", "));
	Console.WriteLine("Use: " + found.USE);
	Console.WriteLine("Estimated cost: " + found.EST_COST);
}
return 0;
