-- Tables that Process Data fills and Generate Report reads. Times are stored as text
-- ("yyyy-MM-dd HH:mm:ss"): the report passes them through TO_TIMESTAMP.
CREATE SCHEMA IF NOT EXISTS imgreporting;

-- Process Data inserts log fields 1..9 and then field 0 (the time), in this order.
CREATE TABLE IF NOT EXISTS imgreporting."AuditLogRaw" (
    ip text,
    httpstatus text,
    httpmethod text,
    appurl varchar(255),
    useremail text,
    role text,
    id text,
    browser text,
    application text,
    datetime text
);

CREATE TABLE IF NOT EXISTS imgreporting."AuditLogRawLogin" (
    ip text,
    status text,
    login text,
    useremail text,
    datetime text
);
