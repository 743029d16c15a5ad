/*
 * Stores and reads a company's questionnaire templates and each template's ordered questions in
 * SQLite, opening a connection per call. SaveTemplate either inserts or updates the template row
 * and then rewrites its question list. The IDs that SaveTemplate gets back are written onto the
 * passed objects, and later calls to GetQuestions and SetTemplateActive use those IDs.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Encore.DAL.Interface;
using Encore.DataContainers.CustomQuestionnaire;
using Microsoft.Data.Sqlite;

namespace Encore.DAL.SQLServer
{
    public class CustomQuestionnaireDataAccess : ICustomQuestionnaireDataAccess
    {
        public IList<CustomQuestionnaire> GetTemplates(int companyId, bool activeOnly)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Microsoft.Data.Sqlite binds the bool as 0 or 1. False makes the first test true
                // and returns every template of the company, while true keeps only rows with
                // Active = 1.
                return connection.Query<CustomQuestionnaire>(
                    "SELECT QuestionnaireTemplateID, CompanyId, Name, Active FROM QuestionnaireTemplate WHERE CompanyId = @companyId AND (@activeOnly = 0 OR Active = 1) ORDER BY Name",
                    new { companyId, activeOnly }).ToList();
            }
        }

        public void SaveTemplate(CustomQuestionnaire template, IList<CustomQuestion> questions)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                if (template.QuestionnaireTemplateID == 0)
                {
                    // An ID of 0 marks a new template: RETURNING hands back the generated key, and
                    // it is written onto the template so the question rows below can point at it.
                    template.QuestionnaireTemplateID = connection.ExecuteScalar<int>(
                        "INSERT INTO QuestionnaireTemplate (CompanyId, Name, Active) VALUES (@CompanyId, @Name, @Active) RETURNING QuestionnaireTemplateID", template);
                }
                else
                {
                    connection.Execute("UPDATE QuestionnaireTemplate SET Name = @Name, Active = @Active WHERE QuestionnaireTemplateID = @QuestionnaireTemplateID", template);
                }
                // The question list is replaced rather than merged. Every existing row is deleted
                // and each passed question is inserted again, so question IDs change on every save
                // and an empty list leaves the template with no questions.
                connection.Execute("DELETE FROM QuestionnaireQuestion WHERE QuestionnaireTemplateID = @QuestionnaireTemplateID", template);
                foreach (CustomQuestion question in questions)
                {
                    question.QuestionnaireTemplateID = template.QuestionnaireTemplateID;
                    // The Order property is bound to the QuestionOrder column, and the new key is
                    // written back onto each question.
                    question.QuestionId = connection.ExecuteScalar<int>(
                        @"INSERT INTO QuestionnaireQuestion (QuestionnaireTemplateID, Text, QuestionOrder) VALUES (@QuestionnaireTemplateID, @Text, @Order)
                          RETURNING QuestionId", question);
                }
            }
        }

        public IList<CustomQuestion> GetQuestions(int questionnaireTemplateID)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // Order is quoted because it is an SQL keyword, and the alias lets Dapper fill the
                // Order property. Questions with equal order are listed by ID.
                return connection.Query<CustomQuestion>(
                    @"SELECT QuestionId, QuestionnaireTemplateID, Text, QuestionOrder AS ""Order"" FROM QuestionnaireQuestion
                      WHERE QuestionnaireTemplateID = @questionnaireTemplateID ORDER BY QuestionOrder, QuestionId", new { questionnaireTemplateID }).ToList();
            }
        }

        public void SetTemplateActive(int questionnaireTemplateID, bool active)
        {
            using (SqliteConnection connection = EncoreDatabase.Open())
            {
                // An ID that matches no template changes no row and raises no error.
                connection.Execute("UPDATE QuestionnaireTemplate SET Active = @active WHERE QuestionnaireTemplateID = @questionnaireTemplateID",
                    new { questionnaireTemplateID, active });
            }
        }
    }
}
