-- Stand-in for the database server's sample database DEMODATA (test data; not part of the product).
-- Applied by stubs/PsqlServer when DEMODATA's file does not exist yet.
CREATE TABLE Billing (
  Student_ID          INTEGER NOT NULL,
  Transaction_Number  SMALLINT NOT NULL,
  Log                 DATETIME,
  Amount_Owed         DECIMAL(7,2),
  Amount_Paid         DECIMAL(7,2),
  Registrar_ID        DECIMAL(10,0),
  Comments            VARCHAR(300),
  PRIMARY KEY (Student_ID, Transaction_Number)
);
INSERT INTO Billing VALUES (100062607, 1, '2024-08-26 09:14:00', 1200.00, 1200.00, 702324112, 'Fall tuition');
INSERT INTO Billing VALUES (100062607, 2, '2024-09-02 11:30:00', 85.50, 0.00, 702324112, 'Lab fee');
INSERT INTO Billing VALUES (100101100, 1, '2024-08-27 14:05:00', 1450.00, 725.00, 702324113, 'Fall tuition, first half paid');
INSERT INTO Billing VALUES (100119924, 1, '2024-08-28 10:45:00', 1200.00, 0.00, 702324112, NULL);
INSERT INTO Billing VALUES (100200345, 1, '2024-08-29 16:20:00', 960.25, 960.25, 702324114, 'Paid in full');
